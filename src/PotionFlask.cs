/// <summary>
/// Three flask kinds; Normal is 0 and therefore the default.
/// </summary>
public enum PotionFlask
{
    Normal,
    Mini,
    Bandolier
}
