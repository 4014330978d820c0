using _GUI._Daikon.Core;

namespace _GUI._Daikon.Menu
{
    /// <summary>
    /// Raised by UIMenuManager.GoToMenu with the menu being left and the menu asked for.
    /// </summary>
    public delegate void OnMenuChange(UIMenuType from, UIMenuType to);
}
