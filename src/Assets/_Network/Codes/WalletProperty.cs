/*
 * Byte-backed wallet property keys, numbered 0 to 3 in declaration order.
 */
namespace Assets._Network.Codes
{
    public enum WalletProperty : byte
    {
        Cash,
        TotalCash,
        TotalCashSpend,
        CashIncrease
    }
}
