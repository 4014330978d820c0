/// <summary>
/// Redeem results numbered from 1, so the zero default matches no member.
/// </summary>
public enum RedeemCodeStatus
{
    Success = 1,
    InvalidCode = 2,
    ExpiredCode = 3,
    AlreadyUsedCode = 4,
    SomeItemsAlreadyOwned = 5,
    ServerError = 6,
}
