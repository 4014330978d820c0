/*
 * On every OnGUI pass, draws the stats window and stores the returned rect back, so a dragged
 * window keeps its place. The stats field must be assigned first.
 */
using UnityEngine;

namespace Assets._Network.Photon
{
    internal class PhotonStatsDisplay : MonoBehaviour
    {
        public PhotonStatsGui stats;

        public PhotonStatsDisplay()
        {
        }

        public void OnGUI()
        {
            this.stats.statsRect = GUILayout.Window(this.stats.WindowId, this.stats.statsRect, new GUI.WindowFunction(this.stats.TrafficStatsWindow), "Messages (shift+tab)", new GUILayoutOption[0]);
        }
    }
}
