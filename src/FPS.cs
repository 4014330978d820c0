/*
 * Counts rendered frames in windows of about one second of level time and draws the last completed
 * count as an on-screen label while isVisible is set.
 */
using UnityEngine;

public class FPS : MonoBehaviour 
{
	public int lastFPS;
	
	public GUIStyle textStyle;
	
	private float timeA;
	private int fps;
	
	private float lastFpsSend;
	
	public bool isVisible = true;
	
	public static FPS instance;
	
	void Awake()
	{
		instance = this;
		timeA = Time.timeSinceLevelLoad;
	}
	
	protected void OnDestroy()
	{
		instance = null;
	}
	
	void Update()
	{
		if (Time.timeSinceLevelLoad - timeA <= 1f)
		{
			fps++;
		}
		else
		{
			float curFps = lastFPS;
			// The +1 counts the frame that closes the window, which is not counted by the
			// increment branch. The window restarts from this frame.
			lastFPS = fps + 1;
			timeA = Time.timeSinceLevelLoad;
			fps = 0;
		}
	}
	
	void OnGUI()
	{
		if (isVisible)
		{
			GUI.Label(new Rect(20,80 , 50, 50), lastFPS.ToString(), textStyle);
		}
	}
}
