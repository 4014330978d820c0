/*
 * Byte-valued game event codes, numbered 0 through 17 in declaration order; inserting or
 * reordering members shifts every later value.
 */
namespace Assets._Network.Codes
{
    /// <summary>
    /// Declared with no access modifier, so it is internal to its assembly.
    /// </summary>
    enum GameEvent : byte
    {
        Start,
        BotPlayerData,
        RoomCommands,
        PalyerInfo,
        EntityPropertiesChanged,
        SpawnMinions,
        FinishGame,
        SyncTools,
        ChatMessage,
        EntityAction,
        PlayerReconnect,
        VoiceMessage,
        VoiceSettings,
        PlayerCommands,
        DebugCommands,
        BundleChanged,
        PingTarget,
        ShowWinner
    }
}
