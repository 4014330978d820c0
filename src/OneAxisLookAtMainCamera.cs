/*
 * Turns the object toward the object named Main Camera. It eases at tempo in Update and snaps on
 * Awake and enable by using a huge rate.
 */
using UnityEngine;

public class OneAxisLookAtMainCamera : MonoBehaviour {
    Transform target;
    public float tempo = 1;

	void Awake(){
		target = GameObject.Find("Main Camera").transform;
        Look(200000);
	}

    void OnEnable()
    {
        Look(200000);
    }

	void Update(){
        Look(tempo);
	}
	
	void Look(float howFast){
		
		Quaternion rotation = Quaternion.LookRotation(target.position - transform.position,Vector3.up);
		// Keeps only the y and w components of the look rotation.
		rotation.x = 0;
		rotation.z = 0;
        // Slerp clamps t to 1, so howFast 200000 reaches the target in one step at normal frame
        // times.
        transform.rotation = Quaternion.Slerp(transform.rotation,rotation,Time.deltaTime * howFast);
	}
}
