/*
 * Collects warnings, errors and other non-Log messages, with their stack traces, into a string.
 * Once turned on with the H key or four or more touches, it draws that string over the whole
 * screen and cannot be turned off again. In the PRODUCTION stage the object deactivates itself at
 * Start.
 */
using UnityEngine;

public class UpdaterGUILogger : MonoBehaviour
{
	public GUIStyle style;
	
    private bool isLogging = false;
	
	private string log= "Err: ";
	
    private void Awake()
    {
		Application.RegisterLogCallback(new Application.LogCallback(HandleLog));
    }

    private void Start()
    {
        if (UpdateManager.instance != null && UpdateManager.instance.Stage == Stage.PRODUCTION)
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (!this.isLogging)
        {
            if (Input.GetKeyDown(KeyCode.H) || Input.touchCount >= 4)
            {
                this.isLogging = true;
            }
        }
    }

    private void OnDestroy()
    {
    }

    private void OnGUI()
    {
		
        if (this.isLogging)
        {
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), log, style);
        }
		
    }
	
    protected void HandleLog(string logString, string stackTrace, LogType type) {
		
		try
		{
	        if (type != LogType.Log)
	        {
	            this.log += logString + "\n";
	            this.log += stackTrace + "\n";
	        }
			// Every message, including plain logs, is also passed to LogCatcher, and any exception
			// thrown here is swallowed.
			LogCatcher.StaticHandleLog(logString, stackTrace, type);
		}
		catch
		{
			
		}
    }
}
