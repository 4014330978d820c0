/*
 * Mutagen tiers numbered 1 to 3 upward, with None set to 4, so None compares greater than
 * PeakOfEvolution.
 */
using System;

namespace Assets._Mutagens.New
{
    [Serializable()]
    public enum MutagenTier
    {
        Basic=1, Advanced=2, PeakOfEvolution=3,None=4
    }
}
