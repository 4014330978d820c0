/*
 * Shows two ping indicators for the team signals Push and Retreat. Awake gives each indicator its
 * type by team: for West the left one is Retreat and the right one Push, and for East this is
 * mirrored. It also scales both indicators by the pixels-to-units factor. OnPing lights the
 * matching indicator and starts a three-second window; during it Update positions both indicators
 * every frame and hides them when the window ends. For a team other than West or East no types are
 * set and OnPing lights nothing.
 */
using Assets._Client;
using Assets._Manager;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDPings : HUDElement
    {
        public static HUDPings instance;

        public GUIPing leftPing;
        public GUIPing rightPing;

        /// <summary>
        /// Time of the latest OnPing; a new ping restarts the three-second window.
        /// </summary>
        private float pingStartTime;
        /// <summary>
        /// True from OnPing until the window ends; Update does nothing while it is false.
        /// </summary>
        private bool isPinged;

        protected override void Awake()
        {
            instance = this;

            if (PlayerManager.instance.LocalHeroTeam == Team.West)
            {
                leftPing.SetType(Team.West, PingType.Retreat);
                rightPing.SetType(Team.West, PingType.Push);
            }
            else if (PlayerManager.instance.LocalHeroTeam == Team.East)
            {
                leftPing.SetType(Team.East, PingType.Push);
                rightPing.SetType(Team.East, PingType.Retreat);
            }

            // Only x and y are multiplied; z is set to 1.
            float pixelMultiplier = PersistentSingleton<GUIManager>.instance.mainLayout.dfGUIManager.PixelsToUnits();
            leftPing.Trans.localScale = new Vector3(leftPing.Trans.localScale.x * pixelMultiplier, leftPing.Trans.localScale.y * pixelMultiplier, 1);
            rightPing.Trans.localScale = new Vector3(rightPing.Trans.localScale.x * pixelMultiplier, rightPing.Trans.localScale.y * pixelMultiplier, 1);
           
        }

        private void Update()
        {
            if (isPinged)
            {
                // Pings are hidden three seconds after the latest OnPing, and they are still
                // positioned once more in that same frame.
                if (pingStartTime + 3 <= Time.time)
                {
                    isPinged = false;
                    HidePings();
                }

                // The screen size comes from GameLayout and the factor from mainLayout. Example: a
                // size of 1000 x 600 and a factor of 0.01 place the left indicator at (3, -2.4)
                // and the right one at (7, -2.4), that is 30% and 70% across and 40% down.
                float width = PersistentSingleton<GUIManager>.instance.GameLayout.dfGUIManager.GetScreenSize().x;
                float height = PersistentSingleton<GUIManager>.instance.GameLayout.dfGUIManager.GetScreenSize().y;
                float unitInPixels = PersistentSingleton<GUIManager>.instance.mainLayout.dfGUIManager.PixelsToUnits();
                float screenWidth = width * unitInPixels;
                float screenHeight = height * unitInPixels;
                leftPing.Trans.localPosition = new Vector3(screenWidth * 0.3f, -screenHeight * 0.4f, -0.15f);
                rightPing.Trans.localPosition = new Vector3(screenWidth * 0.7f, -screenHeight * 0.4f, -0.15f);

            }
        }

        public void OnPing(PingType type)
        {
            isPinged = true;
            pingStartTime = Time.time;
            // Clears both indicators first so only the one matching this ping stays lit.
            HidePings();

            // Uses the same side mapping as Awake, so Push always lights the indicator given the
            // Push type.
            if (PlayerManager.instance.LocalHeroTeam == Team.West)
            {
                if (type == PingType.Push)
                {
                    rightPing.IsPinged = true;
                }
                else if (type == PingType.Retreat)
                {
                    leftPing.IsPinged = true;
                }
            }
            else if (PlayerManager.instance.LocalHeroTeam == Team.East)
            {
                if (type == PingType.Push)
                {
                    leftPing.IsPinged = true;
                }
                else if (type == PingType.Retreat)
                {
                    rightPing.IsPinged = true;
                }
            }
        }

        private void HidePings()
        {
            leftPing.IsPinged = false;
            rightPing.IsPinged = false;
        }

        private void OnDestroy()
        {
            instance = null;
        }
    }
}
