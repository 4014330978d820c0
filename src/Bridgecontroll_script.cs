using UnityEngine;

public class Bridgecontroll_script : MonoBehaviour {
	public Animator bridgeAnim;
	public Animator ropeAnim;

	public bool shake;
	public bool fall;



	// Use this for initialization
	void Start () {
		shake = false;
		fall = false;
	}
	
	// Update is called once per frame
	void Update () {

		bridgeAnim.SetBool ("Shake", shake);
		bridgeAnim.SetBool ("Fall", fall);
		
		ropeAnim.SetBool ("Shake", shake);
		ropeAnim.SetBool ("Fall", fall);


	}


}
