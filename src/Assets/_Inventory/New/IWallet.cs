/*
 * Holds current, total, total-spent and increase cash figures as settable floats. It lets
 * listeners register for cash changes and refreshes from a Photon Hashtable.
 */
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Assets._Inventory.New
{
    public delegate void CashChangeHandler();

    public interface IWallet
    {
        float Cash { get; set; }
        float TotalCash { get; set; }
        float TotalCashSpend { get; set; }
        float CashIncrease { get; set; }
        /// <summary>
        /// Handlers take no arguments, so a listener must read Cash itself when it is called.
        /// </summary>
        void AddCashChangedDelegate(CashChangeHandler updateCash);
        void UpdateProperties(Hashtable hashtable);
    }
}
