/*
 * Declares TowerSerializer under AttackerSerializer with an empty body.
 */
using Assets._Network.DataSerializer.Entity;

using ExitGames.Client.Photon;

using ExitGamesHashtable = ExitGames.Client.Photon.Hashtable;

namespace Assets._Network.DataSerializer.Tower
{
    class TowerSerializer : AttackerSerializer
    {
    }
}
