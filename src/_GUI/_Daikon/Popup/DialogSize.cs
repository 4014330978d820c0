namespace _GUI._Daikon.Popup
{
    /// <summary>
    /// Size of a tutorial dialog window.
    /// </summary>
    public enum DialogSize
    {
        Small,
        Medium,
        Big
    }
}
