// Part of the stand-in of the Photon LoadBalancing API (stubs/Photon/LoadBalancingClient.cs): its
// client made the client of the game's Player, from which PhotonGame derives. It stands here, beside
// the game's Player, because it names it. See README.md.
namespace Assets._Network.Photon.LoadbalancingApi
{
    public abstract class LoadBalancingClient : LoadBalancingClient<Player>
    {
        internal override void SetLocalActorNr(int actorNr)
        {
            LocalPlayer.ChangeLocalID(actorNr);
        }
    }
}
