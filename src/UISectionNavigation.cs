/*
 * Moves gamepad focus across an ordered array of UISection objects under a menu. While the menu is
 * visible, Update reads pad buttons, Escape and Space, and calls PreviousByKey or Next. Each of
 * these starts a coroutine that waits to the end of the frame and then selects the stored child of
 * the nearest usable section in that direction. currentSection is shared state: the coroutines
 * advance it, sections set it through CurrentSection when one of their controls is selected, and
 * showing or hiding the menu resets it to 0. Subclasses hook in through Initialize, Deinitialize
 * and ShowSection, which do nothing here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISectionNavigation : MonoBehaviour
{
    public UISection[] sections;
    /// <summary>
    /// Extra buttons for previous and next. Pressing one of them passes false as defaultButtonUsed,
    /// while the default buttons below pass true.
    /// </summary>
    public List<PadController.ControllerButtons> PreviousSectionButtonTypes;
    public List<PadController.ControllerButtons> NextSectionButtonTypes;
    public PadController.ControllerButtons DefaultPreviousButtonType = PadController.ControllerButtons.BUTB;
    public PadController.ControllerButtons DefaultNextButtonType = PadController.ControllerButtons.BUTA;

    [Tooltip("If set to true, switching sections will be performed under specified conditions")]
    public bool ConditionalSwitching = false;
    [HideInInspector]
    public bool DefaultButtonsIgnoreConditions = false;
    [HideInInspector]
    public bool CheckRight = false;
    [HideInInspector]
    public bool CheckLeft = false;
    [HideInInspector]
    public bool CheckUp = false;
    [HideInInspector]
    public bool CheckDown = false;

    protected int currentSection = 0;

    public int CurrentSection
    {
        get
        {
            return this.currentSection;
        }
        set
        {
            this.currentSection = value;
        }
    }

    private _GUI._Daikon.Core.UIMenu menu;

    /// <summary>
    /// Finds the UIMenu on this object on first use and caches it. Update reads it every frame, so
    /// the object needs a UIMenu.
    /// </summary>
    public _GUI._Daikon.Core.UIMenu Menu
    {
        get
        {
            if (this.menu == null)
            {
                this.menu = GetComponent<_GUI._Daikon.Core.UIMenu>();
            }
            return this.menu;
        }
    }

    /// <summary>
    /// Linear search using Equals. It returns 0 when section is null or not in the array, so an
    /// unknown section counts as the first. Example: with sections [A, B, C], C gives 2 and an
    /// absent D gives 0.
    /// </summary>
    public int GetSectionIndex(UISection section)
    {
        for (int i = 0; i < this.sections.Length; i++)
        {
            if ((section != null) && (this.sections != null) && (this.sections[i] != null) && (this.sections[i].Equals(section)))
            {
                return i;
            }
        }
        return 0;
    }

    protected virtual void Awake()
    {
        if (InputManager.InputType == InputType.Pad)
        {
            this.Initialize();
        }
        InputManager.onInputTypeChanged += this.OnInputTypeChanged;
    }

    protected virtual void OnDestroy()
    {
        this.Deinitialize();
        this.DeinitializeEventHandler();
        InputManager.onInputTypeChanged -= this.OnInputTypeChanged;
    }

    public void InitializeEventHandler()
    {
        this.Menu.Control.ControlShown += this.OnShow;
        this.Menu.Control.ControlHidden += this.OnHide;
    }

    public void DeinitializeEventHandler()
    {
        this.Menu.Control.ControlShown -= this.OnShow;
        this.Menu.Control.ControlHidden -= this.OnHide;
    }

    protected virtual void Initialize()
    {

    }

    protected virtual void Deinitialize()
    {
    }

    /// <summary>
    /// Always tears down first, so a repeated pad notification never leaves a doubled setup. When
    /// pad input starts, ShowSection runs at once.
    /// </summary>
    protected virtual void OnInputTypeChanged(InputType type)
    {
        this.Deinitialize();
        if (type == InputType.Pad)
        {
            this.Initialize();
            this.ShowSection();
        }
    }

    protected virtual void ShowSection()
    {}

    /// <summary>
    /// Each time the menu is shown, navigation restarts at section 0, and with pad input
    /// ShowSection presents it.
    /// </summary>
    protected virtual void OnShow(dfControl control, bool value)
    {
        this.currentSection = 0;
        if (InputManager.InputType == InputType.Pad)
        {
            this.ShowSection();
        }
    }

    protected virtual void OnHide(dfControl control, bool value)
    {
        this.currentSection = 0;
    }

    public event System.Action<dfControl> onMoveToPreviousSection;

    public virtual void Next(bool defaultButtonUsed)
    {
        if (InputManager.InputType == InputType.Pad)
        {
            StartCoroutine(this.WaitForNext(defaultButtonUsed));
        }
    }

    /// <summary>
    /// Waiting to the end of the frame lets other input handling in the same frame run first. If
    /// ControlFocusUsed is set by then, the section does not change.
    /// </summary>
    private IEnumerator WaitForNext(bool defaultButtonUsed)
    {
        yield return new WaitForEndOfFrame();
        if (!InputController.ControlFocusUsed)
        {
            int currentSectionTemp = this.currentSection;
            if (this.CheckConditionalSwitching(currentSectionTemp, defaultButtonUsed))
            {
                yield break;
            }

            // Steps forward past hidden sections and sections with no selected child, without
            // wrapping around. Example: with 3 sections and current 0, if section 1 is hidden and
            // section 2 is visible with a selected child, temp becomes 1 (skipped) and then 2
            // (selected), and currentSection ends as 2. If no section qualifies, temp reaches
            // sections.Length and currentSection is unchanged.
            while (currentSectionTemp < sections.Length)
            {
                ++currentSectionTemp;
                if (currentSectionTemp < sections.Length && sections[currentSectionTemp].selectedChild != null
                    && sections[currentSectionTemp].GetComponent<dfControl>().IsVisible)
                {
                    this.sections[currentSectionTemp].selectedChild.Select();
                    InputController.ControlFocusUsed = true;

                    this.currentSection = currentSectionTemp;
                    break;
                }
            }
        }
    }

    public virtual void Previous(bool defaultButtonUsed)
    {
        if (InputManager.InputType == InputType.Pad)
        {
            StartCoroutine(this.WaitForPrevious(defaultButtonUsed));
        }
    }

    /// <summary>
    /// If the header shows matchmaking, matchmaking is exited first, even when a dialog is open. An
    /// open tutorial dialog or dialog then stops the section move.
    /// </summary>
    public virtual void PreviousByKey(bool defaultButtonUsed)
    {
        if(_GUI._Daikon.Menu.UIHeader.instance.CurrentType == _GUI._Daikon.Menu.UIHeaderType.Matchmaking)
        {
            _GUI._Daikon.Menu.Play.UIPlayMenu.instance.ExitMatchmaking(true);
        }
        
        if(_GUI._Daikon.Popup.UITutorialDialog.instance.IsVisible || _GUI._Daikon.Popup.UIDialog.instance.IsVisible)
        {
            return;
        }
        
        Previous(defaultButtonUsed);
    }

    private IEnumerator WaitForPrevious(bool defaultButtonUsed)
    {
        yield return new WaitForEndOfFrame();
        if (!InputController.ControlFocusUsed)
        {
            int currentSectionTemp = this.currentSection;
            int sectionLeft = this.currentSection;
            if (this.CheckConditionalSwitching(currentSectionTemp, defaultButtonUsed))
            {
                yield break;
            }

            // Mirrors WaitForNext going down. Example: from section 2, if section 1 is hidden and
            // section 0 is usable, section 0 is selected and becomes current. Going below 0 ends
            // the loop with no change.
            while (currentSectionTemp >= 0)
            {
                currentSectionTemp--;
                if (currentSectionTemp >= 0 && sections[currentSectionTemp].selectedChild != null
                    && sections[currentSectionTemp].GetComponent<dfControl>().IsVisible)
                {
                    this.sections[currentSectionTemp].selectedChild.Select();
                    InputController.ControlFocusUsed = true;
                    if (onMoveToPreviousSection != null)
                    {
                        // Sends the control of the section just left; the Select above may already
                        // have made the new section the current one.
                        onMoveToPreviousSection(sections[sectionLeft].selectedChild.Control);
                    }
                    
                    this.currentSection = currentSectionTemp;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true to cancel a move in either direction. A default-button press is never cancelled
    /// when DefaultButtonsIgnoreConditions is set. Otherwise, with ConditionalSwitching on, the
    /// move is cancelled when the current section's selected child has a neighbour in any checked
    /// direction. Example: with CheckLeft on and SelectOnLeft assigned, both Previous and Next do
    /// nothing.
    /// </summary>
    private bool CheckConditionalSwitching(int currentSectionTemp, bool defaultButtonUsed)
    {
        if (this.DefaultButtonsIgnoreConditions && defaultButtonUsed)
        {
            return false;
        }
        if (this.ConditionalSwitching)
        {
            if (this.CheckRight && this.sections[currentSectionTemp].selectedChild != null && this.sections[currentSectionTemp].selectedChild.SelectOnRight != null)
            {
                return true;
            }
            else if (this.CheckLeft && this.sections[currentSectionTemp].selectedChild != null && this.sections[currentSectionTemp].selectedChild.SelectOnLeft != null)
            {
                return true;
            }
            else if (this.CheckUp && this.sections[currentSectionTemp].selectedChild != null && this.sections[currentSectionTemp].selectedChild.SelectOnUp != null)
            {
                return true;
            }
            else if (this.CheckDown && this.sections[currentSectionTemp].selectedChild != null && this.sections[currentSectionTemp].selectedChild.SelectOnDown != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The else-if chain starts at most one move per frame, testing default buttons before the
    /// extra lists and previous before next.
    /// </summary>
    public virtual void Update()
    {
        if (!this.Menu.IsVisible)
        {
            return;
        }
        if (InputManager.InputType == InputType.Pad)
        {
            if (this.IsPreviousDefaultButtonPressed())
            {
                this.PreviousByKey(true);
            }
            else if (this.IsPreviousButtonPressed())
            {
                this.PreviousByKey(false);
            }
            else if (this.IsNextDefaultButtonPressed())
            {
                this.Next(true);
            }
            else if (this.IsNextButtonPressed())
            {
                this.Next(false);
            }
        }
    }

    private bool IsPreviousButtonPressed()
    {
        foreach (PadController.ControllerButtons button in this.PreviousSectionButtonTypes)
        {
            if (Singleton<InputManager>.instance.padController.isPressed(button))
            {
                return true;
            }
        }
        // Escape also counts as a previous press, just as Space does for next below.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            return true;
        }
        return false;
    }

    private bool IsPreviousDefaultButtonPressed()
    {
        return Singleton<InputManager>.instance.padController.isPressed(this.DefaultPreviousButtonType);
    }

    private bool IsNextButtonPressed()
    {
        foreach (PadController.ControllerButtons button in this.NextSectionButtonTypes)
        {
            if (Singleton<InputManager>.instance.padController.isPressed(button))
            {
                return true;
            }
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            return true;
        }
        return false;
    }

    private bool IsNextDefaultButtonPressed()
    {
        return Singleton<InputManager>.instance.padController.isPressed(this.DefaultNextButtonType);
    }
}
