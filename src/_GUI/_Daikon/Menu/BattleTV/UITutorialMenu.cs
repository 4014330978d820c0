/*
 * Declares an empty menu type that takes all its behaviour from UIMenu.
 */
namespace _GUI._Daikon.Menu.BattleTV
{
    using global::_GUI._Daikon.Core;
    using global::_GUI._Daikon.Popup;

    public class UITutorialMenu : UIMenu
    {
    }
}
