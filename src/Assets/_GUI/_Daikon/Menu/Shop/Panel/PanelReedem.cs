/*
 * Redeem panel for the shop that adds no members to the base Panel.
 */
namespace Assets._GUI._Daikon.Menu.Shop.Panel
{
    public class PanelReedem : Panel
    {
        #region Public

        #endregion

        #region Private

        #endregion
    }
}
