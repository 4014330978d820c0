/*
 * Byte codes for debug actions, either a cheat or a console log.
 */
namespace Assets._Network.Codes
{
    enum DebugAction : byte
    {
        Cheat,
        ConsoleLog
    }
}
