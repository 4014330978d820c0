/*
 * Gamepad navigation for the skills menu section. When the menu is visible and input is a pad,
 * each Update does several things. X resets the menu. Right stick left or right changes the
 * selected skill slider's value, and up or down moves the selection with wraparound. Then only the
 * selected skill's highlight is shown. Deinitialize hides every highlight.
 */
using UnityEngine;
using System.Collections;
using Assets._OutGame;

public class UISkillsMenuSectionNavigation : UISectionNavigation
{
    private SkillsMenu skillsMenu;
    /// <summary>
    /// Looked up once on first use and cached.
    /// </summary>
    public SkillsMenu SkillsMenu
    {
        get
        {
            if (skillsMenu == null)
            {
                skillsMenu = GetComponent<SkillsMenu>();
            }
            return skillsMenu;
        }
    }

    #region Privates
    /// <summary>
    /// Index of the selected skill, used for both skillSliders and skillHighlights.
    /// </summary>
    private int currentSkill = 0;
    #endregion
    
    protected override void Deinitialize()
    {
        base.Deinitialize();

        for (int i = 0; i < SkillsMenu.skillHighlights.Count; i++)
        {
            SkillsMenu.skillHighlights[i].IsVisible = false;
        }
    }

    protected override void ShowSection()
    {
        base.ShowSection();

        StartCoroutine(SelectFirstSkill());
    }

    /// <summary>
    /// Waits one frame after the section shows, then focuses the first skill splice only if the
    /// menu is still visible by then.
    /// </summary>
    private IEnumerator SelectFirstSkill()
    {
        yield return new WaitForEndOfFrame();

        if (SkillsMenu.IsVisible)
        {
            dfGUIManager.SetFocus(SkillsMenu.skillsSplices[0].GetComponent<dfButton>());
        }
    }

    /// <summary>
    /// Wraps to the last slider, e.g. with 3 sliders 0 becomes -1, then 2.
    /// </summary>
    public void PreviousSkill()
    {
        currentSkill--;
        if (currentSkill < 0)
        {
            currentSkill = SkillsMenu.skillSliders.Count - 1;
        }
    }

    /// <summary>
    /// Wraps to the first, e.g. with 3 sliders 2 becomes 3, then 0.
    /// </summary>
    public void NextSkill()
    {
        currentSkill++;
        if (currentSkill > SkillsMenu.skillSliders.Count - 1)
        {
            currentSkill = 0;
        }
    }

    public override void Update()
    {
        if (!SkillsMenu.IsVisible)
        {
            return;
        }

        if (InputManager.InputType == InputType.Pad)
        {
            #region Reset
            if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.BUTX))
            {
                SkillsMenu.Reset();
            }
            #endregion

            #region Right Stick
            // An else-if chain, so at most one stick direction acts per frame.
            if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_LEFT))
            {
                SkillsMenu.skillSliders[currentSkill].Value--;
            }
            else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_RIGHT))
            {
                SkillsMenu.skillSliders[currentSkill].Value++;
            }
            else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_UP))
            {
                PreviousSkill();
            }
            else if (Singleton<InputManager>.instance.padController.isPressed(PadController.ControllerButtons.RIGHTSTICK_DOWN))
            {
                NextSkill();
            }
            #endregion
            
            #region Highlight next skill
            for (int i = 0; i < SkillsMenu.skillHighlights.Count; i++)
            {
                SkillsMenu.skillHighlights[i].IsVisible = i == currentSkill;
            }
            #endregion
        }
    }
}
