/*
 * Byte-backed matchmaking modes with explicit values 0, 1 and 2.
 */
namespace Assets._Network.Photon.LoadbalancingApi
{
	public enum MatchmakingMode : byte
	{
		FillRoom=0,
		SerialMatching=1,
		RandomMatching=2,
    }
}
