/*
 * Byte-backed event property keys, numbered 0 to 4 in declaration order.
 */
namespace Assets._Network.Codes
{
    public enum EventProperty : byte
    {
        ChatMessage,
        ChatSender,
        StartTime,
        VoiceMessage,
        VoiceSettings
    }
}
