/*
 * Byte keys for debug message fields; here Time is 0 and ID is 1, the reverse of ActionProperty.
 */
using System;

namespace Assets._Network.Codes
{
    enum DebugProperty : byte
    {
        Time,
        ID,
        Action,
        Arguments,
        Message
    }
}
