/*
 * Shows the control only when the linked tutorial dialog's dialogType matches this one and forPad
 * agrees with whether the input type is Pad; otherwise hides it.
 */
using Assets._Others.Tools;
using _GUI._Daikon.Popup;
using UnityEngine;

public class UITutorialPadDependant : UIPadDependant
{
    public DialogType dialogType;
    
    public UITutorialDialog tutorialDialog;

    #region Unity
    public override void AdjustToInputType(InputType type)
    {
        if (type == InputType.Pad)
        {            
            if (forPad && tutorialDialog.dialogType == dialogType)
            {
                Control.Show();
            }
            else
            {
                Control.Hide();                
            }
        }
        else
        {
            if (!forPad && tutorialDialog.dialogType == dialogType)            
            {
                Control.Show();
            }
            else
            {
                Control.Hide();                
            }
        }
    }
    #endregion
}
