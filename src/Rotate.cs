using UnityEngine;

public class Rotate : MonoBehaviour {
	
	Transform trans;
	dfControl control;
	public float rotSpeed=10f;
	
	// Use this for initialization
	void Start () {
	
		trans = this.gameObject.transform;
		control = GetComponent<dfControl>();
	
	}
	
	// Update is called once per frame
	void Update () {
		

		
		// Without a dfControl the piece always spins; with one, it spins only while the control is
		// visible.
		if((control != null && control.IsVisible) || control==null)
		{
			// Scaled by deltaTime, so rotSpeed is degrees per second, e.g. 10 gives a full turn in
			// 36 seconds.
			trans.Rotate(Vector3.forward * rotSpeed * Time.deltaTime);
		}

		
		
		
	}
}
