/// <summary>
/// Byte-backed fight style with two members, Meele at 0 and Range at 1.
/// </summary>
public enum HeroFightStyle : byte
{
    Meele,
    Range
}
