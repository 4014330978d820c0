// Stand-in for the Photon Unity SDK's PhotonStatsGui: the draggable window of a peer's connection
// figures that PhotonStatsDisplay shows. Written from the game's calls; see README.md.
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonStatsGui : MonoBehaviour
{
    public Rect statsRect = new Rect(0, 100, 200, 50);

    public int WindowId = 100;

    /// <summary>
    /// The peer whose figures the window shows.
    /// </summary>
    public PhotonPeer peer;

    public void TrafficStatsWindow(int windowId)
    {
        if (peer != null)
        {
            GUILayout.Label("State: " + peer.PeerState + " at " + peer.ServerAddress);
            GUILayout.Label("Round trip: " + peer.RoundTripTime + " ms +/- " + peer.RoundTripTimeVariance);
            GUILayout.Label("Server time: " + peer.ServerTimeInMilliSeconds);
        }
        GUI.DragWindow();
    }
}
