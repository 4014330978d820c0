/*
 * An empty menu type; all of its behavior is inherited from UIMenu.
 */
using Assets._Manager;
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.Popup;

namespace _GUI._Daikon.Menu.Play
{
    public class UITutorials : UIMenu
    {
    }
}
