/*
 * Wraps the Player passed along with join or leave notifications.
 */
namespace Assets._Network.Photon
{
    public class PlayerLeftJoinEventArgs
    {
        public Player player;

        public PlayerLeftJoinEventArgs(Player p)
        {
            player = p;
        }

    }
}
