/*
 * Parents the object to the camera controller singleton's trans at a fixed local offset, so it
 * moves with the camera. It destroys itself when a different level loads.
 */
using UnityEngine;

public class DustCameraFollow : MonoBehaviour {
	
	string loadedLevel = null;


    public Vector3 offset; 

	
	void Start () {
        loadedLevel = Application.loadedLevelName;
        transform.parent = Singleton<CameraController>.instance.trans;
        transform.localRotation = Quaternion.identity;
        transform.localPosition = offset; 
	}

	void OnLevelWasLoaded(int level)
	{
		// Skips the check when a level loads before Start has recorded the level name.
		if(string.IsNullOrEmpty(loadedLevel))
			return;
		 
				
		if(!loadedLevel.Equals(Application.loadedLevelName))
		{
			Destroy(gameObject);
		}
	}
	

}
