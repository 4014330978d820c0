/*
 * Groups the UISectionControl children of one panel for gamepad navigation. While pad input is
 * active it listens to each child's onSelect and remembers the chosen one in selectedChild. It
 * also tells the nearest parent UISectionNavigation that this section is now current, and that
 * navigation selects selectedChild when it moves into this section. With setDefaultOnHide, hiding
 * the panel resets selectedChild to defaultChild.
 */
using UnityEngine;

public class UISection : MonoBehaviour
{
    public UISectionControl selectedChild;
    public bool setDefaultOnHide;
    public UISectionControl defaultChild;
    [HideInInspector]
    public UISectionControl[] sectionControls;

    private dfControl mainControl;
    protected UISectionNavigation sectionNavigation;

    protected virtual void Awake()
    {
        if (InputManager.InputType == InputType.Pad)
        {
            this.Initialize();
        }
        InputManager.onInputTypeChanged += this.OnInputTypeChanged;

        this.mainControl = GetComponent<dfControl>();
        if(this.setDefaultOnHide)
        {
            this.mainControl.IsVisibleChanged += this.OnSectionVisibilityChange;
        }
    }

    private void OnDestroy()
    {
        this.Deinitialize();
        InputManager.onInputTypeChanged -= this.OnInputTypeChanged;
        // Removing a handler that was never added, as when setDefaultOnHide is off, has no effect.
        this.mainControl.IsVisibleChanged -= this.OnSectionVisibilityChange;
    }

    /// <summary>
    /// Handlers are first removed from the last collected controls and only then collected again,
    /// so repeated pad notifications never add a handler twice.
    /// </summary>
    private void OnInputTypeChanged(InputType type)
    {
        this.Deinitialize();
        if (type == InputType.Pad)
        {
            this.Initialize();
        }
    }

    /// <summary>
    /// Searches parents only, starting at the parent of t and climbing to the root. Returns null if
    /// no parent has the component.
    /// </summary>
    public static UISectionNavigation FindParentNavigation(Transform t)
    {
        if (t == null || t.parent == null)
        {
            return null;
        }

        UISectionNavigation result = t.parent.GetComponent<UISectionNavigation>();
        if (result)
        {
            return result;
        }
        return FindParentNavigation(t.parent);
    }

    public virtual void Initialize()
    {
        this.sectionNavigation = FindParentNavigation(transform);
        // GetComponentsInChildren also includes a UISectionControl on this object itself.
        this.sectionControls = GetComponentsInChildren<UISectionControl>();
        foreach (UISectionControl control in this.sectionControls)
        {
            control.onSelect += this.OnControlSelect;
        }
    }

    public virtual void Deinitialize()
    {
        if (this.sectionControls == null)
        {
            return;
        }
        foreach (UISectionControl control in this.sectionControls)
        {
            control.onSelect -= this.OnControlSelect;
        }
    }

    private void OnControlSelect(dfControl sectionControl)
    {
        if (sectionNavigation)
        {
            this.sectionNavigation.CurrentSection = this.sectionNavigation.GetSectionIndex(this);
        }
        this.selectedChild = sectionControl.GetComponent<UISectionControl>();
    }

    private void OnSectionVisibilityChange(dfControl control, bool b)
    {
        if (this.setDefaultOnHide && !this.mainControl.IsVisible)
        {
            this.selectedChild = this.defaultChild;
        }
    }
}
