/*
 * Two region values, EU at 0 and US at 1.
 */
using UnityEngine;

namespace Assets._Network.Tools
{
    public enum Regions
    {
        EU,
        US
    }
}
