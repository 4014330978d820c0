/*
 * Lets a gamepad cycle through the character menu's left, middle and right filter checkboxes with
 * the shoulder buttons. Initialize gathers the three checkboxes into a list, and ShowSection sets
 * the tracked index to whichever one is checked. Previous and Next step that index with wraparound
 * and check the new box.
 */
using _GUI._Daikon.Menu.Profile;
using System.Collections.Generic;
using UnityEngine;

public class UICharacterMenuSectionNavigation : UISectionNavigation {

    /// <summary>
    /// Looked up from the same GameObject on first access through CharacterMenu, then cached.
    /// </summary>
    private UICharacterMenu characterMenu;

    private List<dfCheckbox> filterPanelButtons;
    /// <summary>
    /// Index into filterPanelButtons. It is resynced from the checkboxes only when the section is
    /// shown.
    /// </summary>
    private int currentPanel;

    public UICharacterMenu CharacterMenu
    {
        get
        {
            if (characterMenu == null)
                characterMenu = GetComponent<UICharacterMenu>();

            return characterMenu;
        }
    }

    /// <summary>
    /// Must run before ShowSection, Previous or Next, which all read filterPanelButtons.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        filterPanelButtons = new List<dfCheckbox>();
        filterPanelButtons.Add(CharacterMenu.filterPanel.leftFilter);
        filterPanelButtons.Add(CharacterMenu.filterPanel.middleFilter);
        filterPanelButtons.Add(CharacterMenu.filterPanel.rightFilter);
    }

    protected override void ShowSection()
    {
        base.ShowSection();
        // Takes the first checked box; if none is checked, currentPanel keeps its previous value.
        for (var i = 0; i < filterPanelButtons.Count; i++)
        {
            if (filterPanelButtons[i].IsChecked)
            {
                currentPanel = i;
                break;
            }
        }
    }

    public override void Previous(bool defaultButtonUsed)
    {
        // Wraps around: with three buttons, Previous from 0 goes to 2, and Next from 2 goes back
        // to 0.
        if (currentPanel - 1 >= 0)
        {
            currentPanel -= 1;
            filterPanelButtons[currentPanel].IsChecked = true;
        }
        else
        {
            currentPanel = filterPanelButtons.Count - 1;
            filterPanelButtons[currentPanel].IsChecked = true;
        }
    }

    public override void Next(bool defaultButtonUsed)
    {
        if (currentPanel + 1 < filterPanelButtons.Count)
        {
            currentPanel += 1;
            filterPanelButtons[currentPanel].IsChecked = true;
        }
        else
        {
            currentPanel = 0;
            filterPanelButtons[currentPanel].IsChecked = true;
        }
    }
    public override void Update()
    {
        // Input is read only while the menu is visible and the pad is the active input. If LB and
        // RB are both pressed in one frame, Previous and then Next run and the index ends where it
        // started.
        if (CharacterMenu.IsVisible && InputManager.InputType == InputType.Pad)
        {
            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.LB))
            {
                Previous(false);
            }
            if (InputManager.instance.padController.isPressed(PadController.ControllerButtons.RB))
            {
                Next(false);
            }
        }
    }

}
