/// <summary>
/// Two audio categories; VoiceOver is 0 and therefore the default value.
/// </summary>
public enum AudioEmissionCategory
{
    VoiceOver,
    SFX
}
