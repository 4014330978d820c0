/// <summary>
/// Statuses numbered explicitly from 1 to 9, so none equals the zero default.
/// </summary>
public enum StatusType
{
    Start = 1,
    Pending = 2,
    Paid = 3,
    FailedPayment = 4,
    FailedInsert = 5,
    Restored = 6,
    Done = 7,
    WrongBonusCode = 8,
    WrongReceiptProductId = 9
}
