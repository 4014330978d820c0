/*
 * A menu button whose circle sprite is rechecked every frame: with touch input it follows the
 * button's selected state, and with other input it shows while the control holds focus or the
 * mouse is over it.
 */
using _GUI._Daikon.Core;
using UnityEngine;

public class UIPlayMenuButton : UIMenuButton
{
    public dfSprite circleSprite;

    protected override void Update()
    {
        base.Update();

        if( InputManager.InputType == InputType.Touch )
        {
            if( IsSelected )
            {
                ShowCircle();
            }
            else
            {
                HideCircle();
            }
        }
        else
        {
            if( Control.ContainsFocus || Control.ContainsMouse )
            {
                ShowCircle();
            }
            else
            {
                HideCircle();
            }
        }
    }

    public void ShowCircle()
    {
        circleSprite.Show();
    }

    public void HideCircle()
    {
        circleSprite.Hide();
    }
}
