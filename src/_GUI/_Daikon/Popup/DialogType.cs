namespace _GUI._Daikon.Popup
{
    /// <summary>
    /// Buttons of a tutorial dialog: none, an OK button, or the close and don't-show-again pair
    /// (TwoButtons is the same pair as BothButtons).
    /// </summary>
    public enum DialogType
    {
        NoneButtons,
        OneOkButton,
        BothButtons,
        TwoButtons = BothButtons
    }
}
