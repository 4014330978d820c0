/*
 * Plain holder for a friend in matchmaking: name, ID, room tag and invite state.
 */
using Galmetec.ServerEngine.Client.Model;

namespace Assets._Network
{
	public class MatchmakingFriend
	{
		public string Name { get; set; }
		public string ID { get; set; }
		public QuickgameData.RoomTag RoomTag { get; set; }

		public MatchmakingInviteState State;
		
	}
}
