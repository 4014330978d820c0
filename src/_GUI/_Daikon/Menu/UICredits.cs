/*
 * Declares an empty menu type whose behaviour comes entirely from UIMenu.
 */
namespace _GUI._Daikon.Menu
{
    using _GUI._Daikon.Core;
    using _GUI._Daikon.Popup;

    public class UICredits : UIMenu
    {
    }
}
