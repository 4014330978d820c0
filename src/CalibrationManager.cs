/*
 * Lets a gamepad user set the GUI scale by growing or shrinking the camera's orthographic size
 * with the left stick, then saves it as the "GUIScale" pref when A is pressed. Awake hides the
 * persistent updater GUI and suspends menu rendering. Confirming turns the updater GUI back on.
 * When the settings menu exists, it also destroys this calibration screen and resumes menu
 * rendering. Otherwise it reloads the "main" scene after destroying the DontDestroyManagers
 * object. Only pad input is handled.
 */
using UnityEngine;
using System.Collections;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Menu;

public class CalibrationManager : Singleton<CalibrationManager> 
{
    public Camera camera;
    public GameObject guiContainer;

    protected override void Awake()
    {
        base.Awake();
        if (PersistentSingleton<DontDestroyUpdaterGUI>.instance != null)
        {
            PersistentSingleton<DontDestroyUpdaterGUI>.instance.gameObject.SetActive(false);
        }

        if (UIMenuLayout.instance != null)
        {
            UIMenuLayout.instance.dfGUIManager.SuspendRendering();
        }
    }

    private void Update()
    {        
        // Forced to a solid black clear every frame, so any other camera setting is overridden.
        camera.backgroundColor = new Color(0.0f, 0.0f, 0.0f);
        camera.clearFlags = CameraClearFlags.SolidColor;

        if (InputManager.InputType == InputType.Pad)
        {
            if (camera)
            {
                if (Singleton<InputManager>.instance.padController.isDown(PadController.ControllerButtons.LEFTSTICK_UP))
                {
                    // Growth is only allowed while the size is at most 1.2, and shrinking only
                    // while it is at least 0.8, so one last step can carry it slightly past either
                    // bound.
                    if (camera.orthographicSize <= 1.2)
                    {
                        camera.orthographicSize += 0.005f * (-Singleton<InputManager>.instance.padController.getAnalog(PadController.ControllerAnalogs.LEFTY) - 0.5f);
                    }
                }

                if (Singleton<InputManager>.instance.padController.isDown(PadController.ControllerButtons.LEFTSTICK_DOWN))
                {
                    if (camera.orthographicSize >= 0.8f)
                    {
                        camera.orthographicSize -= 0.005f * (Singleton<InputManager>.instance.padController.getAnalog(PadController.ControllerAnalogs.LEFTY) - 0.5f);
                    }
                }

                if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTA))
                {
                    // The flag gates this branch: once set, further presses skip it until other
                    // code clears it.
                    if (!InputController.ControlFocusUsed)
                    {
                        InputController.ControlFocusUsed = true;

                        PlayerPrefs.SetFloat("GUIScale", camera.orthographicSize);

                        if (PersistentSingleton<DontDestroyUpdaterGUI>.instance != null)
                        {
                            PersistentSingleton<DontDestroyUpdaterGUI>.instance.gameObject.SetActive(true);
                        }
                        
                        guiContainer.SetActive(false);
                        // Branch chosen by whether the settings menu exists.
                        if (UISettingsMenu.instance != null)
                        {
                            Destroy(guiContainer.transform.parent.gameObject);
                            Destroy(gameObject);
                            if (UIMenuLayout.instance != null)
                            {
                                UIMenuLayout.instance.dfGUIManager.ResumeRendering();
                            }
                        }
                        else
                        {
                            StartCoroutine(LoadMain_Coroutine());
                        }
                    }
                }
            }
        }
    }

    IEnumerator LoadMain_Coroutine()
    {
        // Deferred to the end of the frame, so the managers are destroyed and the scene loaded
        // after this frame has rendered.
        yield return new WaitForEndOfFrame();
        
        if (Singleton<DontDestroyManagers>.instance != null)
        {
            Destroy(Singleton<DontDestroyManagers>.instance.gameObject);
        }
        Application.LoadLevel("main");
    }
}
