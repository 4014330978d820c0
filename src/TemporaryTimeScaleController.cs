/*
 * Draws a draggable IMGUI debug window that shows Time.timeScale and, outside multiplayer, buttons
 * that set it anywhere from 0.1x to 32x. Hiding the window also hides the bug report button and
 * turns off the netstat debug option. Update shows the window again on the H key or a touch with
 * three or more fingers, and restores both. The component destroys itself when the game manager
 * reports the end of a game.
 */
using UnityEngine;

public class TemporaryTimeScaleController : MonoBehaviour
{
    private bool hiden = false;
    private Rect windowRect = new Rect(100, 200, 300, 100);

    private Assets._Client.Team currenTeam = Assets._Client.Team.West;
    private string[] teamNames = System.Enum.GetNames(typeof(Assets._Client.Team));

    private void Start()
    {
        Singleton<Assets.game.GameManager>.instance.onGameEndEvent += OnGameEnd;
    }

    protected void OnDestroy()
    {
        // The Unity object check skips unsubscribing when the game manager is already gone or
        // destroyed.
        if (Singleton<Assets.game.GameManager>.instance)
        {
            Singleton<Assets.game.GameManager>.instance.onGameEndEvent -= OnGameEnd;
        }
    }

    private void OnGameEnd(Assets._Client.Team team, float timSinceStart)
    {
        Destroy(this);
    }

    private void OnGUI()
    {
        if (this.hiden)
            return;

        // Screen.dpi is 0 when Unity cannot tell the density, and then the scale falls back to 1.
        // Otherwise 160 dpi counts as 1, so 320 dpi draws the window at 2x.
        var dpi = System.Math.Abs(Screen.dpi) < 1 ? 1 : Screen.dpi / 160f;
        GUI.matrix *= Matrix4x4.Scale(Vector3.one * dpi);

        // The returned rectangle is stored so that dragging the window carries over to later
        // frames.
        this.windowRect = GUILayout.Window(0, this.windowRect, this.DoMyWindow, "Current timeScale = " + Time.timeScale);
    }

    private void DoMyWindow(int windowID)
    {
        if (GUILayout.Button("Hide (pres H or tap 3 fingers to show)"))
        {
            this.hiden = true;
            if (_GUI._Daikon.HUD.HUDBugReport.instance != null && _GUI._Daikon.HUD.HUDBugReport.instance.enabled)
            {
                _GUI._Daikon.HUD.HUDBugReport.instance.gameObject.SetActive(false);
            }

            Assets._Debug.DebugManager.options[Assets._Debug.DebugOption.netstat] = false;
        }

        if (!Singleton<NetworkManager>.instance.isMultiplayer)
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("0.1x")) Time.timeScale = 0.1f;
            if (GUILayout.Button("0.5x")) Time.timeScale = 0.5f;
            if (GUILayout.Button("1x")) Time.timeScale = 1f;
            if (GUILayout.Button("2x")) Time.timeScale = 2f;
            if (GUILayout.Button("4x")) Time.timeScale = 4f;
            if (GUILayout.Button("8x")) Time.timeScale = 8f;
            if (GUILayout.Button("16x")) Time.timeScale = 16f;
            if (GUILayout.Button("32x")) Time.timeScale = 32f;
            GUILayout.EndHorizontal();
        }

        GUI.DragWindow();
    }

    private void Update()
    {
        if (this.hiden)
        {
            if (Input.GetKeyUp(KeyCode.H) || (Input.touchCount >= 3))
            {
                this.hiden = false;
                if (_GUI._Daikon.HUD.HUDBugReport.instance != null && _GUI._Daikon.HUD.HUDBugReport.instance.enabled)
                {
                    _GUI._Daikon.HUD.HUDBugReport.instance.gameObject.SetActive(true);
                }

                Assets._Debug.DebugManager.options[Assets._Debug.DebugOption.netstat] = true;
            }
        }
    }
}
