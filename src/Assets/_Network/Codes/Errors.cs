/*
 * Byte-backed error codes numbered from zero in declaration order, so reordering members changes
 * their values.
 */
namespace Assets._Network.Codes
{
    public enum Errors : byte
    {
        RoomNameTaken,
        RoomFull,
        NetworkError,
        NoHeadlessRooms,
        HeadlessError,
        AFK,
        RoomDoesNotExist,
        ReplayDownloadingError
    }
}
