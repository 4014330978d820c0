/*
 * Keeps a vertical list of map buttons snapped so that one button sits at a fixed Y offset inside
 * the scroll panel, and that button is the selected map. Start collects the panel's dfButton
 * children and selects the first. Each Update eases the scroll position toward a button. When
 * unlocked and the panel has stopped coasting, the target is the nearest button, and the selection
 * follows it. After an explicit SelectNewMap(dfButton) call, the target is the chosen button until
 * it is within 5 units. Every selection change deselects the old button, selects the new one and
 * raises MapChanged.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Assets.DFGUI.Scripts.Controls.Galmetec
{
    [dfCategory("Basic Controls")]
    [dfTooltip( "Implements auto scollable panel" )]
    [dfHelp( "http://www.daikonforge.com/docs/df-gui/classdf_scroll_panel.html" )]
    [AddComponentMenu( "Daikon Forge/User Interface/Containers/Maps Roller Panel" )]
    [Serializable]
    public class dfMapsMenuRoller: MonoBehaviour
    {

        public dfScrollPanel       ScrollPanel;
        /// <summary>
        /// Rebuilt by Start from the scroll panel's children, so entries set in the inspector are
        /// discarded.
        /// </summary>
        public List<dfButton>      MapButtons;
        public dfButton            CurrentMap;

        /// <summary>
        /// Receives the newly selected button's UIPlayMenuMapButton after each selection change; it
        /// may be left unassigned.
        /// </summary>
        public Action<UIPlayMenuMapButton> MapChanged;

        /// <summary>
        /// While true, Update scrolls toward CurrentMap instead of picking the nearest button.
        /// </summary>
        private Boolean            locked = false;
        /// <summary>
        /// Relative Y at which the selected button should come to rest.
        /// </summary>
        private Int32              buttonMiddle = 170;
        /// <summary>
        /// Multiplied by Time.deltaTime to give the Lerp fraction, so at 50 fps each frame covers
        /// about a fifth of the remaining distance.
        /// </summary>
        private Single             speed = 10f;

        public void Start()
        {
            locked = false;
            MapButtons.Clear();
            for (Int32 i = 0; i < ScrollPanel.Controls.Count; ++i)
            {
                if (ScrollPanel.Controls[i].GetComponent<dfButton>())
                {
                    MapButtons.Add( ScrollPanel.Controls[i].GetComponent<dfButton>() );
                }
            }
            if (MapButtons.Count > 0)
            {
                // The parameterless SelectNewMap reads element 0, so it runs only when at least
                // one button was found.
                SelectNewMap();
            }
        }

        /// <summary>
        /// Does not lock, so the next Update may move the selection to whichever button is nearest.
        /// </summary>
        private void SelectNewMap()
        {
            if (CurrentMap != null)
            {
                CurrentMap.GetComponent<UIPlayMenuMapButton>().Deselect();
            }
            CurrentMap = MapButtons[0];
            CurrentMap.GetComponent<UIPlayMenuMapButton>().Select();
            if (MapChanged != null)
            {
                MapChanged( CurrentMap.GetComponent<UIPlayMenuMapButton>() );
            }
        }

        public void SelectNewMap(dfButton newMap)
        {
            // While the panel is still coasting or locked, the request is dropped, unless input
            // comes from a pad.
            if ((ScrollPanel.ScrollMomentum != Vector2.zero || locked) && 
                (InputManager.InputType != InputType.Pad))
                return;

            UIPlayMenuMapButton selectedButton = newMap.GetComponent<UIPlayMenuMapButton>();
            // Choosing the current map again does nothing, and buttons without a
            // UIPlayMenuMapButton are ignored.
            if (selectedButton != null && CurrentMap != newMap)
            {
                CurrentMap.GetComponent<UIPlayMenuMapButton>().Deselect();
                CurrentMap = newMap;
                CurrentMap.GetComponent<UIPlayMenuMapButton>().Select();
                // Locking stops Update from replacing this choice with the nearest button while
                // the panel scrolls to it.
                this.Lock();
                if (MapChanged != null)
                {
                    MapChanged( CurrentMap.GetComponent<UIPlayMenuMapButton>() );
                }
            }
        }

        private void Update()
        {
            if (!ScrollPanel.IsVisible)
                return;

            if (MapButtons.Count == 0)
                return;

            if (!locked)
            {
                // Snapping waits until vertical momentum is exactly zero.
                if (ScrollPanel.ScrollMomentum.y != 0)
                    return;

                // Picks the button whose Y is closest to buttonMiddle; with buttonMiddle 170 that
                // is the one nearest Y 170.
                dfButton newSelectedButton = MapButtons.OrderBy( a => Math.Abs(a.RelativePosition.y - buttonMiddle) ).ToList().First();
                if (newSelectedButton == null)
                    return;

                // Signed offset from the rest position: a button at Y 200 gives 30.
                Single relatedY = newSelectedButton.RelativePosition.y - buttonMiddle;
                if (Math.Abs( relatedY ) > 5)
                {
                    // Sign times Abs equals relatedY, so with relatedY 30 and a fraction of 0.2
                    // the scroll Y grows by 6 this frame.
                    ScrollPanel.ScrollPosition = new Vector2( ScrollPanel.ScrollPosition.x, Mathf.Lerp( ScrollPanel.ScrollPosition.y, ScrollPanel.ScrollPosition.y + Math.Sign( relatedY ) * Math.Abs( relatedY ), Time.deltaTime * speed ) );
                }

                if (CurrentMap != newSelectedButton)
                {
                    CurrentMap.GetComponent<UIPlayMenuMapButton>().Deselect();
                    CurrentMap = newSelectedButton;
                    CurrentMap.GetComponent<UIPlayMenuMapButton>().Select();
                    if (MapChanged != null)
                    {
                        MapChanged( CurrentMap.GetComponent<UIPlayMenuMapButton>() );
                    }
                }
            }
            else
            {
                // Targets the chosen map, whichever button is currently nearest.
                Single relatedY = CurrentMap.RelativePosition.y - buttonMiddle;
                if (Math.Abs( relatedY ) > 5)
                {
                    ScrollPanel.ScrollPosition = new Vector2( ScrollPanel.ScrollPosition.x, Mathf.Lerp( ScrollPanel.ScrollPosition.y, ScrollPanel.ScrollPosition.y + Math.Sign( relatedY ) * Math.Abs( relatedY ), Time.deltaTime * speed ) );
                }
                else
                {
                    // Within 5 units counts as arrived, and nearest-button snapping resumes.
                    locked = false;
                }
            }
        }

        public void Lock()
        {
            locked = true;
        }
    }
}
