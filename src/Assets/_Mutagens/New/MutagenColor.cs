/*
 * Bit-flag mutagen colours, each a distinct power of two so they combine; for example, Red | Blue
 * gives 3.
 */
using System;

namespace Assets._Mutagens.New
{
    [Serializable()]
    [Flags()]
    public enum MutagenColor
    {
        None=0, Red=1, Blue=2, Yellow=4, Purple=8, Orange=16, Green=32, White=64
    }
}
