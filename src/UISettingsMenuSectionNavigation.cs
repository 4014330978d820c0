/*
 * Drives gamepad navigation of a settings menu that has a left panel of sliders and a right panel
 * of flag items. ShowSection starts a coroutine that focuses the first slider and fixes the lowest
 * slider index. Update then reads pad buttons each frame: shoulder buttons and triggers switch
 * panels, the d-pad or left stick moves between or adjusts sliders, and A applies the settings.
 * currentSetting is the shared index into both the slider list and the highlight list, and -1
 * means no slider is highlighted.
 */
using System;
using System.Linq;
using _GUI._Daikon.Menu;
using UnityEngine;

public class UISettingsMenuSectionNavigation : UISectionNavigation
{
    private int inRow = 2;
    private UISettingsMenu settingsMenu;
    private int currentSetting = 0;
    private int startSetting = 0;
    public SelectedPanel selectedPanel = SelectedPanel.LEFT;
	public dfControl advertsCheckbox;

    public enum SelectedPanel
    {
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Looks up UISettingsMenu on the same GameObject on first read and caches it in settingsMenu,
    /// which several members read directly.
    /// </summary>
    public UISettingsMenu SettingsMenu
    {
        get
        {
            if (settingsMenu == null)
            {
                settingsMenu = GetComponent<UISettingsMenu>();
            }
            return settingsMenu;
        }
    }

    /// <summary>
    /// Starts with every slider highlight hidden; Update later shows only the one at
    /// currentSetting.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        for (int i = 0; i < SettingsMenu.settingHighlights.Count; i++)
        {
            SettingsMenu.settingHighlights[i].IsVisible = false;
        }
    }

    /// <summary>
    /// Links each flag item to its neighbours, passing the flags' controls in list order, then
    /// points the adverts checkbox's up move at the last flag. It reads the settingsMenu field,
    /// which the SettingsMenu getter fills.
    /// </summary>
    public void SetUpFlagConnections()
    {
        for (int i = 0; i < settingsMenu.flagItems.Count; i++)
        {
            SetUpConnections(settingsMenu.flagItems[i].GetComponent<UISectionControl>(), i, new dfList<dfControl>(settingsMenu.flagItems.Select(a => a.Control).ToList()));
        }

        advertsCheckbox.GetComponent<UISectionControl>().SelectOnUp = LinqTools.Enumerable.Last(settingsMenu.flagItems).Control;
    }

    protected override void Deinitialize()
    {
        base.Deinitialize();
        for (int i = 0; i < SettingsMenu.settingHighlights.Count; i++)
        {
            SettingsMenu.settingHighlights[i].IsVisible = false;
        }
    }

    protected override void ShowSection()
    {
        base.ShowSection();
        StartCoroutine(SelectFirstSetting());
    }

    /// <summary>
    /// Focusing waits until the end of the frame. On iPhone the screen slider gets focus and
    /// startSetting becomes 1, so PreviousSetting and NextSetting never reach index 0.
    /// currentSetting is reset even when the menu is hidden.
    /// </summary>
    private System.Collections.IEnumerator SelectFirstSetting()
    {
        yield return new WaitForEndOfFrame();
        if (SettingsMenu.IsVisible)
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                dfGUIManager.SetFocus(SettingsMenu.qualitySlider);
                startSetting = 0;
            }
            else
            {
                dfGUIManager.SetFocus(SettingsMenu.screenSlider);
                startSetting = 1;
            }
        }
        currentSetting = startSetting;
    }

    /// <summary>
    /// Wraps from startSetting to the last index; with 4 sliders and startSetting 1, index 1 goes
    /// to 3.
    /// </summary>
    public void PreviousSetting()
    {
        currentSetting--;
        if (currentSetting < startSetting)
        {
            currentSetting = SettingsMenu.settingSliders.Count - 1;
        }
    }

    /// <summary>
    /// Wraps past the last index back to startSetting; with 4 sliders and startSetting 1, index 3
    /// goes to 1.
    /// </summary>
    public void NextSetting()
    {
        currentSetting++;
        if (currentSetting > SettingsMenu.settingSliders.Count - 1)
        {
            currentSetting = startSetting;
        }
    }

    /// <summary>
    /// Fills only the directions not already set, treating the flags as two rows of flags.Count / 2
    /// items.
    /// </summary>
    private void SetUpConnections(UISectionControl currentSectionControl, int i, dfList<dfControl> flags)
    {
        if (currentSectionControl.SelectOnLeft == null)
        {
            // Adding Count before the modulo keeps the index non-negative: with 6 flags, i = 0
            // gives (-1 + 6) % 6 = 5, the last flag.
            var sel = i - 1;
            sel += flags.Count;
            sel %= flags.Count;
            currentSectionControl.SelectOnLeft = flags[sel];
        }

        if (currentSectionControl.SelectOnRight == null)
        {
            var sel = i + 1;
            sel += flags.Count;
            sel %= flags.Count;
            currentSectionControl.SelectOnRight = flags[sel];
        }

        if (currentSectionControl.SelectOnDown == null)
        {
            // With 6 flags, i = 1 goes down to 4, while i = 4 gives 7, past the end, so it leads
            // to the adverts checkbox.
            int sel = i + flags.Count / 2;

            if (sel < flags.Count)
            {
                currentSectionControl.SelectOnDown = flags[sel];
            }
            else
            {

                currentSectionControl.SelectOnDown = advertsCheckbox;
            }
            
        }

        if (currentSectionControl.SelectOnUp == null)
        {
            // Up wraps between rows: with 6 flags, i = 1 goes to 4 and i = 4 goes to 1.
            var sel = i;
            if (sel < flags.Count / 2)
            {
                sel += flags.Count/2;
            }
            else
            {
                sel -= flags.Count/2;
            }


            currentSectionControl.SelectOnUp = flags[sel];
        }
    }

    public override void Update()
    {
        // Input is ignored while the menu is hidden or a calibration manager exists.
        if (!SettingsMenu.IsVisible || CalibrationManager.instance != null)
        {
            return;
        }

        if (InputManager.InputType == InputType.Pad)
        {
            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.LB) ||
                InputManager.instance.padController.isPressed(PadController.ControllerButtons.LTRIGGER))
            {
                // Returns to the first slider and focuses the first visible one of quality, vibe
                // or music.
                currentSetting = startSetting;
                selectedPanel = SelectedPanel.LEFT;
                if (settingsMenu.qualitySlider.IsVisible)
                {
                    dfGUIManager.SetFocus(settingsMenu.qualitySlider);
                }
                else if (settingsMenu.vibeSlider.IsVisible)
                {
                    dfGUIManager.SetFocus(settingsMenu.vibeSlider);
                }
                else if (settingsMenu.musicSlider.IsVisible)
                {
                    dfGUIManager.SetFocus(settingsMenu.musicSlider);
                }

                settingsMenu.selectedFlagItem.DeHighlight();
            }

            else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RB) ||
                     InputManager.instance.padController.isPressed(PadController.ControllerButtons.RTRIGGER))
            {

                // Switches panels only when selectedFlagItem is one of flagItems; otherwise these
                // buttons do nothing.
                var firstFlagItem =
                    settingsMenu.flagItems.FirstOrDefault(
                        a => a == settingsMenu.selectedFlagItem);

                if (firstFlagItem != null)
                {
                    selectedPanel = SelectedPanel.RIGHT;
                    dfGUIManager.SetFocus(firstFlagItem.Control);
                    firstFlagItem.Select();

                    // -1 matches no highlight index, so the loop below hides every slider
                    // highlight, and LeftSettingsControl, which indexes settingSliders with
                    // currentSetting, is not called while the right panel is active.
                    currentSetting = -1;
                }

            }


            switch (selectedPanel)
            {
                case SelectedPanel.LEFT:
                    LeftSettingsControl();
                    break;
                case SelectedPanel.RIGHT:
                    RightSettingsControl();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            for (int i = 0; i < SettingsMenu.settingHighlights.Count; i++)
            {
                SettingsMenu.settingHighlights[i].IsVisible = i == currentSetting;
            }
            // Runs only while InputController.ControlFocusUsed is clear, and sets it before
            // applying.
            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.BUTA) &&
                !InputController.ControlFocusUsed)
            {
                InputController.ControlFocusUsed = true;
                SettingsMenu.ApplySettings();
            }

            if (UpdateManager.instance.IsForTV &&
                InputManager.instance.padController.isPressed(PadController.ControllerButtons.BUTY))
            {
                // On TV builds, Y leaves the menu for the scene named "calibration".
                Application.LoadLevel("calibration");
            }
        }
    }


    private void RightSettingsControl()
    {
    }

    /// <summary>
    /// Acts on one direction per call, in the order left, right, up, down.
    /// </summary>
    private void LeftSettingsControl()
    {
        if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFT) ||
            InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_LEFT))
        {
            // Quality and vibe sliders move in whole steps of 1, while other sliders move by 0.1.
            if (SettingsMenu.settingSliders[currentSetting].Equals(SettingsMenu.qualitySlider) ||
                SettingsMenu.settingSliders[currentSetting].Equals(SettingsMenu.vibeSlider))
            {
                SettingsMenu.settingSliders[currentSetting].Value -= 1;
            }
            else
            {
                SettingsMenu.settingSliders[currentSetting].Value -= 0.1f;
            }
        }
        else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RIGHT) ||
                 InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_RIGHT))
        {
            if (SettingsMenu.settingSliders[currentSetting].Equals(SettingsMenu.qualitySlider) ||
                SettingsMenu.settingSliders[currentSetting].Equals(SettingsMenu.vibeSlider))
            {
                SettingsMenu.settingSliders[currentSetting].Value += 1;
            }
            else
            {
                SettingsMenu.settingSliders[currentSetting].Value += 0.1f;
            }
        }
        else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.UP) ||
                 InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_UP))
        {
            PreviousSetting();
        }
        else if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.DOWN) ||
                 InputManager.instance.padController.isPressed(PadController.ControllerButtons.LEFTSTICK_DOWN))
        {
            NextSetting();
        }
    }
}
