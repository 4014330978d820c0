/// <summary>
/// Login result codes; WrongLogin, not LoginSuccess, is the zero default.
/// </summary>
public enum ResultCodes
{
    WrongLogin,
    ServiceUnavailable,
    LoginSuccess
}
