/*
 * Sets which sprite an empty slot in the character list displays.
 */
using _GUI._Daikon.Core;
using Assets._OutGame;
using UnityEngine;

public class ProfileCharacterListPlaceholder : UIElement
{
    public dfSprite sprite;

    public void Init(string placeholderName)
    {
        sprite.SpriteName = placeholderName;
    }

}
