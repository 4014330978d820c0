/*
 * Pairs a statistic type with the inspector-assigned label that displays its value.
 */
using UnityEngine;

using Assets._Common;

public class CharacterStatsItem : MonoBehaviour
{
    public StatisticType Type;

    public dfLabel ValueLabel;
}
