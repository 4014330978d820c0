/*
 * Callback that carries a Reward, the current rank and the current wins in a row.
 */
using Galmetec.ServerEngine.Client.Model;

public delegate void OnPlayerRankUpdate(Reward reward, int currentRank, int currentWinsInRow);
