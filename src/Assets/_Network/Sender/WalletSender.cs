/*
 * Wraps a Wallet so that each cash value assigned through it is recorded in modified under its
 * WalletProperty key before being written to the wallet. Reads and delegate registration pass
 * straight through. GetAllSlots returns a full snapshot of all four values in the same keyed
 * shape, read through the wallet.
 */
using Assets._Inventory.New;
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using Assets._Debug;

namespace Assets._Network.Sender
{
    public class WalletSender : IWallet
    {
        /// <summary>
        /// One entry per WalletProperty key, so repeated assignments keep only the latest value. It
        /// stays null when the constructor got a null wallet.
        /// </summary>
        internal Hashtable modified;

        public Wallet Wallet;

        public WalletSender(Wallet wallet)
        {
            Wallet = wallet;
            if (wallet == null)
            {
                DebugManager.LogError("Wallet is null!");
            }
            else
            {
                modified = new Hashtable();
            }
        }
        
        public float Cash
        {
            get { return Wallet.Cash; }
            set {
                // The value is recorded before it is written, so modified holds exactly what was
                // assigned.
                modified[WalletProperty.Cash] = value;
                Wallet.Cash = value;
            }
        }

        public float TotalCash
        {
            get { return Wallet.TotalCash; }
            set { 
                modified[WalletProperty.TotalCash] = value;
                Wallet.TotalCash = value;
            }
        }

        public float TotalCashSpend
        {
            get { return Wallet.TotalCashSpend; }
            set {
                modified[WalletProperty.TotalCashSpend] = value;
				Wallet.TotalCashSpend = value;
            }
        }

        public float CashIncrease
        {
            get { return Wallet.CashIncrease; }
            set {
                modified[WalletProperty.CashIncrease] = value;
                Wallet.CashIncrease = value;
            }
        }

        public void AddCashChangedDelegate(CashChangeHandler updateCash)
        {
            Wallet.AddCashChangedDelegate(updateCash);
        }

        /// <summary>
        /// Incoming values are applied straight to the wallet and are not recorded in modified.
        /// </summary>
        public void UpdateProperties(Hashtable hashtable)
        {
            Wallet.UpdateProperties(hashtable);
        }

        /// <summary>
        /// Keys here are the WalletProperty values as they are, the same keys the setters use in
        /// modified.
        /// </summary>
        public object GetAllSlots()
        {
            var res = new Hashtable();
            res[WalletProperty.CashIncrease] = CashIncrease;
            res[WalletProperty.Cash] = Cash;
            res[WalletProperty.TotalCash] = TotalCash;
            res[WalletProperty.TotalCashSpend] = TotalCashSpend;

            return res;
        }
    }
}
