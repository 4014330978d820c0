using Assets._Manager;
using Assets.Inventory;
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.GUI;
using _GUI._Daikon.GUI.Items;
using _GUI._Daikon.Popup;
using _GUI._Debug;
using _GUI.UI;

namespace _GUI._Daikon.Menu.Play
{
    /// <summary>
    /// Tutorials menu; it uses only the behaviour of UIMenu.
    /// </summary>
    public class UITutorials : UIMenu
    {
    }
}
