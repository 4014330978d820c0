/// <summary>
/// Skin categories; None sits at 6, so the zero default is Skins.
/// </summary>
public enum SkinCategory
{
    Skins,
    Weapon,
    Head,
    Torso,
    Legs,
    Special,
    None,
    FullSets,
}
