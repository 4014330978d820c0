/// <summary>
/// Four GUI audio event types; Global, not None, is the zero default.
/// </summary>
public enum GUIAudioEventType
{
    Global,
    None,
    Custom,
    CustomFile
}
