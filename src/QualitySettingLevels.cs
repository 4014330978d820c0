/*
 * Explicit quality levels 0 to 4, plus OutGame at 5.
 */
using UnityEngine;

public enum QualitySettingLevels
{
    Low = 0,
    Medium = 1,
    High = 2,
    VeryHigh = 3,
    Best = 4,
    OutGame = 5
}
