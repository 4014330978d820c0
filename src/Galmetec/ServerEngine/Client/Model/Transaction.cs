namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A store purchase as the backend recorded it.
    /// </summary>
    public class Transaction
    {
        public long PurchaseId { get; set; }

        public int UserId { get; set; }

        public string ReceiptProductId { get; set; }

        public StatusType Status { get; set; }
    }
}
