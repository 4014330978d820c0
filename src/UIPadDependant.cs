/*
 * Shows or hides its control depending on whether pad or other input is active, optionally also
 * requiring another control to be focused or visible. Start hides it, applies the current input
 * type and subscribes to input changes and to the targets' focus and visibility events; each of
 * those events re-runs AdjustToInputType, and OnDestroy removes the subscriptions.
 */
using UnityEngine;
using _GUI._Daikon.Core;
using HideInInspector = UnityEngine.HideInInspector;

public class UIPadDependant : UIElement
{

    public bool forPad = true;
    public bool forTV;
    public bool onlyOnVisible = false;
    public bool onlyOnFocus = false;

    [HideInInspector]
    [SerializeField]
    private dfControl targetToCheckVisibility;

    [HideInInspector]
    [SerializeField]
    private dfControl targetToCheckFocus;

    public dfControl TargetToCheckFocus {
        get {
            return targetToCheckFocus;
        }
        set {
            targetToCheckFocus = value;
        }
    }

    public dfControl TargetToCheckVisibility {
        get {
            return targetToCheckVisibility;
        }
        set {
            targetToCheckVisibility = value;
        }
    }

    protected override void Start() {
        base.Start();
        Control.Hide();
        AdjustToInputType( InputManager.InputType );
        InputManager.onInputTypeChanged += OnInputTypeChanged;
        BindTargetToCheckFocus();
        BindTargetToCheckVisibility();
    }


    private void CatchFocusStateChange( dfControl control, dfFocusEventArgs e ) {
        AdjustToInputType( InputManager.InputType );
    }

    private void CatchVisibilityChange( dfControl control, bool value ) {
        AdjustToInputType( InputManager.InputType );
    }


    public virtual void AdjustToInputType( InputType type ) {
        // With pad input the control is changed only when forPad is set and forTV is either off or
        // UpdateManager reports TV; otherwise it keeps its current visibility. With any other
        // input it is shown exactly when forPad is false.
        if ( type == InputType.Pad ) {
            if (
                    ( forPad && !forTV )
                    ||
                    ( forPad && forTV && UpdateManager.instance.IsForTV )
                ) {
                if ( IsTargetFocused() && IsTargetVisible() ) {
                    Control.Show();
                } else {
                    Control.Hide();
                }
            }
        } else {
            if ( !forPad ) {
                Control.Show();
            } else {
                Control.Hide();
            }
        }
    }

    private bool IsTargetFocused() {
        // Passes when focus is not required; when it is, a missing target counts as unfocused and
        // keeps the control hidden.
        return
        !onlyOnFocus
        ||
        ( onlyOnFocus && TargetToCheckFocus != null && TargetToCheckFocus.HasFocus );
    }

    private bool IsTargetVisible() {
        return
        !onlyOnVisible
        ||
        ( onlyOnVisible && TargetToCheckVisibility != null && TargetToCheckVisibility.IsVisible );
    }



    private void OnInputTypeChanged( InputType type ) {
        AdjustToInputType( type );
    }

    public void OnDestroy() {
        // Detaching here stops input type changes from reaching a destroyed component.
        InputManager.onInputTypeChanged -= OnInputTypeChanged;
        UnBindTargetToCheckFocus();
        UnBindTargetToCheckVisibility();
    }


    public void BindTargetToCheckFocus() {
        // Unbinding first stops repeated calls from attaching the handlers twice.
        UnBindTargetToCheckFocus();
        if ( onlyOnFocus && TargetToCheckFocus != null ) {
            TargetToCheckFocus.EnterFocus += CatchFocusStateChange;
            TargetToCheckFocus.LeaveFocus += CatchFocusStateChange;
        }
    }

    public void UnBindTargetToCheckFocus() {
        // The guard reads the current flag and target, so call this before changing onlyOnFocus or
        // TargetToCheckFocus and bind again afterwards, or the old handlers stay attached.
        if ( onlyOnFocus && TargetToCheckFocus != null ) {
            TargetToCheckFocus.EnterFocus -= CatchFocusStateChange;
            TargetToCheckFocus.LeaveFocus -= CatchFocusStateChange;
        }
    }


    public void BindTargetToCheckVisibility() {
        UnBindTargetToCheckVisibility();
        if ( onlyOnVisible && TargetToCheckVisibility != null ) {
            TargetToCheckVisibility.IsVisibleChanged += CatchVisibilityChange;
        }
    }

    public void UnBindTargetToCheckVisibility() {
        if ( onlyOnVisible && TargetToCheckVisibility != null ) {
            TargetToCheckVisibility.IsVisibleChanged -= CatchVisibilityChange;
        }
    }




}
