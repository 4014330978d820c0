/*
 * Runs the in-game options panel: camera zoom slider, music and sound mute toggles, vibration
 * toggle and quit. Start moves the panel under "SettingsButton Parent", records the current
 * vibration mode and zoom, then hides it. Muting saves the current volumes and sets them to zero,
 * and unmuting writes them back. Dragging the zoom slider locks the shop camera, and Update
 * unlocks it 0.1 seconds after the last change; pad left and right step the slider while it has
 * focus. In tutorial mode Show nearly stops time and Hide restarts it, and the panel destroys
 * itself when the state becomes LoadingMenu.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDOptions : HUDElement
    {
        public static HUDOptions instance;

        /// <summary>
        /// `new` hides inherited members with these names; these static events are raised at the
        /// end of this class's Show and Hide.
        /// </summary>
        public new static System.Action onShow;
        public new static System.Action onHide;

        public dfControl firstButton;
        public dfSlider cameraSlider;
        private float musicVolume;
        private float announcerVolume;
        private float guiVolume;
        private float soundsVolume;
        private float voiceoversVolume;
        /// <summary>
        /// Each Playing flag is kept as the opposite of its Muted or Disabled partner.
        /// </summary>
        [HideInInspector]
        public bool musicPlaying;
        public bool musicMuted;
        [HideInInspector]
        public bool soundPlaying;
        public bool soundMuted;
        [HideInInspector]
        public bool vibePlaying;
        public bool vibeDisabled;

        /// <summary>
        /// Mode restored when vibration is turned back on; it is never None.
        /// </summary>
        private VibrationMode initaialVibrationMode;

        private float lastZoomDrag;

        private dfControl settingsParentControl;
        private bool usedSlowAction;

        protected override void Awake()
        {
            base.Awake();
            instance = this;
        }

        protected override void Start()
        {
            PersistentSingleton<GameStateManager>.instance.onStateChanged += OnStateChanged;
            // The absolute position is read before reparenting and reused as the relative position
            // under the new parent, as HUDMiniMap does for its button.
            Vector3 settingsPos = Control.GetAbsolutePosition();

            settingsParentControl = GameObject.Find("SettingsButton Parent").GetComponent<dfControl>();
            settingsParentControl.AddControl(Control);
            Control.RelativePosition = settingsPos;
                  
            // Audio is assumed unmuted at start; no volume is saved until the first mute.
            musicMuted = false;
            musicPlaying = true;
            soundMuted = false;
            soundPlaying = true;

            vibeDisabled = VibrationManager.instance.VibratingMode == VibrationMode.None;
            vibePlaying = !vibeDisabled;

            cameraSlider.Value = CameraController.instance.GetCurrentZoom();

            // If vibration is off at start, turning it on selects StunOnly; otherwise the current
            // mode, for example StunAndHit, is the one restored.
            initaialVibrationMode = VibrationManager.instance.VibratingMode == VibrationMode.None
                ? VibrationMode.StunOnly
                : VibrationManager.instance.VibratingMode;
            // The panel starts closed; this Hide also raises onHide.
            Hide();
        }

        private void OnStateChanged(GameStateType state)
        {
            if (state == GameStateType.LoadingMenu)
            {
                Destroy(this.gameObject);
            }
        }

        private void OnDestroy()
        {
            instance = null;
            if (PersistentSingleton<GameStateManager>.instance != null)
            {
                PersistentSingleton<GameStateManager>.instance.onStateChanged -= OnStateChanged;
            }
        }

        private void Update()
        {
            // Once 0.1 seconds have passed since the last slider change, LockCamera is set false
            // on every frame.
            if (Time.time - lastZoomDrag > 0.1f)
            {
                HUDShop.LockCamera = false;
            }

            if (cameraSlider.HasFocus)
            {
                if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFT) ||
                    InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_LEFT))
                {
                    StartCoroutine(ChangeSliderValueOnPadButtonDown(cameraSlider, new[] { PadController.ControllerButtons.LEFT, PadController.ControllerButtons.LEFTSTICK_LEFT }, -0.08f));
                }
                else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RIGHT) ||
                         InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_RIGHT))
                {
                    StartCoroutine(ChangeSliderValueOnPadButtonDown(cameraSlider, new[] { PadController.ControllerButtons.RIGHT, PadController.ControllerButtons.LEFTSTICK_RIGHT }, .08f));
                }
            }
        }

        /// <summary>
        /// Steps the slider by valueModifier every 0.1 seconds while any listed button is down,
        /// stopping as soon as the slider loses focus; holding for 0.35 seconds with -0.08 gives
        /// four steps, -0.32 in total. WaitForSeconds uses scaled time.
        /// </summary>
        private IEnumerator ChangeSliderValueOnPadButtonDown(dfSlider slider, PadController.ControllerButtons[] buttons, float valueModifier)
        {
            while (CheckButtonPressed(buttons))
            {
                if (!cameraSlider.HasFocus)
                {
                    break;
                }
                slider.Value += valueModifier;
                yield return new WaitForSeconds(0.1f);
            }
        }

        private bool CheckButtonPressed(PadController.ControllerButtons[] buttons)
        {
            // True if at least one button is down; an empty array gives false.
            return buttons.Any((button) => { return InputManager.instance.padController.isDown(button); });
        }

        public void OnReturnClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            HUDShop.LockCamera = false;
            Hide();
        }

        public void OnValueChanged(dfControl control, float value)
        {
            // Records the time so Update can release the camera lock 0.1 seconds after the last
            // change.
            lastZoomDrag = Time.time;
            HUDShop.LockCamera = true;
            CameraController.instance.SetZoomProgress(value);
        }

        public void OnToggleMusicClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            musicMuted = !musicMuted;
            musicPlaying = !musicMuted;
            if (musicMuted)
            {   
                // Saves the current volume before zeroing it, so the next unmute restores it.
                musicVolume = AudioManager.instance.VolumeMusic;
                AudioManager.instance.VolumeMusic = 0;
            }
            else
            {
                AudioManager.instance.VolumeMusic = (musicVolume);
            }
        }

        public void OnToggleSoundClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            soundMuted = !soundMuted;
            soundPlaying = !soundMuted;
            if (soundMuted)
            {
                // Sounds, announcer, GUI and voiceovers are all saved and zeroed together, and
                // restored together below.
                soundsVolume = AudioManager.instance.VolumeSounds;
                announcerVolume = AudioManager.instance.VolumeAnnouncer;
                guiVolume = AudioManager.instance.VolumeGUI;
                voiceoversVolume = AudioManager.instance.VolumeVoiceovers;
                AudioManager.instance.VolumeSounds = 0;
                AudioManager.instance.VolumeAnnouncer = 0;
                AudioManager.instance.VolumeGUI = 0;
                AudioManager.instance.VolumeVoiceovers = 0;
            }
            else
            {
                AudioManager.instance.VolumeSounds = soundsVolume;
                AudioManager.instance.VolumeAnnouncer = announcerVolume;
                AudioManager.instance.VolumeGUI = (guiVolume);
                AudioManager.instance.VolumeVoiceovers = voiceoversVolume;
            }
        }

        public void OnToggleVibeClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            vibeDisabled = !vibeDisabled;
            vibePlaying = !vibeDisabled;
            // Goes through the VibratingMode setter, which saves the preference and rebinds the
            // hero handlers.
            VibrationManager.instance.VibratingMode = vibeDisabled ? VibrationMode.None : initaialVibrationMode;
        }

        public void OnQuitClick(dfControl control, dfMouseEventArgs mouseEvent)
        { 
            Hide();
            // Closes the options first, then opens the quit dialog.
            PersistentSingleton<GUIManager>.instance.GameLayout.HudQuit.Show();
        }

        public override void Show()
        {
            base.Show();
            if (TutorialManager.IsTutorialModeOn)
            {
                // Skipped when time is already nearly stopped, so usedSlowAction is set only when
                // this panel slowed time itself.
                if (Time.timeScale > 0.01f)
                {
                    SlowAction();
                }

                // Only the root Control is checked; if it is missing, this object's active
                // controls and those of its children are added.
                if (!dfInputManager.PermAllowedForEventControls.Contains(this.Control))
                {
                    dfInputManager.PermAllowedForEventControls.AddRange(GetComponentsInChildren<dfControl>());
                }
            }
            if (InputManager.InputType == InputType.Pad)
            {
                // With pad input, focus goes to firstButton so the panel can be navigated at once.
                firstButton.Focus();
            }

            if (onShow != null)
            {
                onShow();
            }
        }

        public override void Hide()
        {
            base.Hide();

            // Restores time only if this panel slowed it, and then sets it to 1, not to the
            // earlier value.
            if (TutorialManager.IsTutorialModeOn && usedSlowAction)
            {
                UnSlowAction();
            }
            
            if (onHide != null)
            {
                onHide();
            }
        }

        public void Toggle()
        {
            if (!IsVisible)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void SlowAction()
        {
            usedSlowAction = true;
            // 0.0001 is below the 0.01 check in Show, so showing the panel again does not slow
            // time twice.
            Time.timeScale = 0.0001f;
        }

        private void UnSlowAction()
        {
            usedSlowAction = false;
            Time.timeScale = 1f;
        }
    }
}
