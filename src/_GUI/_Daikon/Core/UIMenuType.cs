namespace _GUI._Daikon.Core
{
    /// <summary>
    /// The menus a UIMenuItem of the menu layout pairs with its UIMenu; UIMenuManager opens them by
    /// this type. PVP and COOP name the same menus as PVPMenu and COOPMenu.
    /// </summary>
    public enum UIMenuType
    {
        Login,
        MainMenu,
        PlayMenu,
        PVPMenu,
        COOPMenu,
        PracticeMenu,
        RoomLobby,
        MatchSummary,
        Tutorial,
        ShopMenu,
        Account,
        Friends,
        PVP = PVPMenu,
        COOP = COOPMenu
    }
}
