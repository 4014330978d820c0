using UnityEngine;

/// <summary>
/// Base class for mob reset tickers.
/// </summary>
public class SpawnerTicker : MonoBehaviour
{
    /// <summary>
    /// Event that tells the spawner to spawn the monsters.
    /// </summary>
    public event System.Action OnTick;

    protected void FireOnTick()
    {
        // Only the game master raises OnTick; on other clients every ticker stays silent and
        // spawns arrive over the network.
        if (NetworkManager.IsGameMaster)
        {
            if(OnTick != null)
            OnTick();
        }
    }
}
