/// <summary>
/// Sources for initial data; None is 0, so an unset value reads as None.
/// </summary>
public enum LoadInitDataType
{
    None,
    DataBase,
    LocalJson,
    JsonWWW
}
