/// <summary>
/// Eight kinds of loadable data; Scene is 0 and therefore the default.
/// </summary>
public enum LoadDataType
{
    Scene,
    Layout,
    Model,
    Icons,
    EntityData,
    EntityLobbyData,
    SkillData,
    Skins
}
