/*
 * Holds a player's current cash together with running totals and an increase rate. Subscribers
 * added through AddCashChangedDelegate are called whenever Cash is set, including when
 * UpdateProperties applies values received in a Photon hashtable.
 */
namespace Assets._Inventory.New
{
public class Wallet:IWallet
{
    /// <summary>
    /// Keys of the Photon hashtable read by UpdateProperties.
    /// </summary>
    private const byte CashKey = 0;
    private const byte TotalCashKey = 1;
    private const byte TotalCashSpendKey = 2;
    private const byte CashIncreaseKey = 3;

    private float _cash;

    public float TotalCash { get; set; }

    public float TotalCashSpend { get; set; }
    public float CashIncrease { get; set; }
    private CashChangeHandler onCashChanged;

    /// <summary>
    /// Cash is set before any delegate can be added, so construction raises no cash event;
    /// TotalCash starts equal to the initial cash.
    /// </summary>
    public Wallet(float initalCash, float cashIncrease)
    {
        Cash = initalCash;
        CashIncrease = cashIncrease;
        TotalCash = Cash;
    }
    public void AddCashChangedDelegate(CashChangeHandler updateCash)
    {
        onCashChanged += updateCash;
    }

    public void RemoveCashChangedDelegate(CashChangeHandler updateCash)
    {
        if (updateCash != null)
        {
            onCashChanged -= updateCash;
        }
    }

    /// <summary>
    /// Only keys that are present are applied. Each value must be a boxed float, or the cast throws
    /// InvalidCastException.
    /// </summary>
    public void UpdateProperties(ExitGames.Client.Photon.Hashtable hashtable)
    {
        if (hashtable.ContainsKey(CashKey))
        {
            Cash = (float) hashtable[CashKey];
        }
        if (hashtable.ContainsKey(TotalCashKey))
        {
            TotalCash = (float) hashtable[TotalCashKey];
        }
        if (hashtable.ContainsKey(TotalCashSpendKey))
        {
            TotalCashSpend = (float) hashtable[TotalCashSpendKey];
        }
        if (hashtable.ContainsKey(CashIncreaseKey))
        {
            CashIncrease = (float) hashtable[CashIncreaseKey];
        }
    }

    public float Cash
    {
        get{ return _cash;}
        set
        {
            // Subscribers are called on every set, even when the value is unchanged.
            _cash = value;
            if (onCashChanged != null)
            {
                onCashChanged();
            }
        }
    }

}
}
