/*
 * Declares mouse-event bit flags that can be combined, and a plain pair of integer X/Y
 * coordinates.
 */
using System;
public class MouseOperations
{
    /// <summary>
    /// Each member is a distinct single bit, so values can be OR-ed; for example LeftDown | LeftUp
    /// gives 0x6.
    /// </summary>
    [Flags]
    public enum MouseEventFlags
    {
        LeftDown = 0x00000002,
        LeftUp = 0x00000004,
        MiddleDown = 0x00000020,
        MiddleUp = 0x00000040,
        Move = 0x00000001,
        Absolute = 0x00008000,
        RightDown = 0x00000008,
        RightUp = 0x00000010
    }

    public struct MousePoint
    {
        public int X;
        public int Y;

        public MousePoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
