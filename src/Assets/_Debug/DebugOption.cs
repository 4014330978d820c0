/*
 * Lists debug switches as lowercase members; values run from 0 in declaration order, and the enum
 * is internal.
 */
using UnityEngine;

namespace Assets._Debug
{
    enum DebugOption
    {
        avoid, qtree, hud, network, react, minions, spawn, search, path, fow, offroad, minimap, pos, turnold, avfix, trees, attack, score, ghost, back, 
        master, lowq, testroom, shopdebug, fowdebug, netstat, joyfix, netusage, pathlog, liferegen, 
		manaregen, autoattack, bugreport, bots, ioscrash1, ioscrash2, ioscrash3, hiqlobby, inappff, inappf, botskins, guicut
    }
}
