/// <summary>
/// Three location codes numbered 0 to 2; pl_PL is the default.
/// </summary>
public enum LoactionType
{
    pl_PL,
    eng_GB,
    ger_D
}
