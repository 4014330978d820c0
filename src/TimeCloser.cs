using UnityEngine;

/// <summary>
/// Quits the application timeToClose seconds after the object starts.
/// </summary>
public class TimeCloser : MonoBehaviour {

    public float timeToClose;
    private float startTime;
	// Use this for initialization
	void Start () 
    {
        startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (startTime + timeToClose < Time.time)
        {
            // Application.Quit has no effect in the editor.
            Application.Quit();
        }
	}
}
