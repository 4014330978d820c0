/*
 * Drives the minimap HUD panel and the settings button attached to it. When UIScreenDependant
 * reports its final position, the button is moved under the "SettingsButton Parent" control at the
 * same coordinates and hidden. After that, game state, shop and quit events show or hide it. A
 * coroutine polls once a second for a MinimapScreener with a texture and copies that texture into
 * the map sprite. OnDestroy undoes every subscription and destroys the button, because it no
 * longer sits under this object.
 */
using System.Collections;
using Assets;
using Assets._Manager;
using Assets._GUI._Daikon.HUD;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDMiniMap : HUDElement
    {
        public static HUDMiniMap instance;
        public bool isDraggingMinimap;
        public bool isHoldingMinimap;

        public dfTextureSprite map;
        public dfButton settingsButton;
        private dfControl settingsParentControl;

        private float lastMinimapClickTime;

        private MinimapScreener minimapScreener;

        private bool isInited;

        /// <summary>
        /// Only stores the flag; nothing in this class reads or sets it.
        /// </summary>
        public bool IsInited { get { return isInited; } set { isInited = value; } }

        private bool wasHeroCentering;

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            // Needs a UIScreenDependant on the same GameObject; that event fires only when
            // resizing ran, so otherwise the button is neither reparented nor hidden here.
            this.GetComponent<UIScreenDependant>().onPositionCalculated += this.OnPositionCalculated;
        }

        private void OnPositionCalculated()
        {
            // The absolute position is read before reparenting and then set as the position
            // relative to the new parent.
            Vector3 settingsPos = settingsButton.GetAbsolutePosition();

            // GameObject.Find returns null when no object has this name, and the next GetComponent
            // call then throws.
            settingsParentControl = GameObject.Find("SettingsButton Parent").GetComponent<dfControl>();
            settingsParentControl.AddControl(settingsButton);
            settingsButton.RelativePosition = settingsPos;

            settingsButton.Hide();
        }

        protected override void Start()
        {
            PersistentSingleton<GameStateManager>.instance.onStateChanged += OnStateChanged;
            HUDShop.onShowShop += OnShowShop;
            HUDShop.onHideShop += OnHideShop;
            HUDQuitGame.onQuit += OnQuit;

            StartCoroutine(MapCheck());
        }

        private void OnStateChanged(GameStateType state)
        {
            // States other than PlayingGame and LoadingMenu leave the button as it is.
            if (state == GameStateType.PlayingGame)
            {
                settingsButton.Show();
            }
            if (state == GameStateType.LoadingMenu)
            {
                settingsButton.Hide();
            }
        }

        private void OnQuit()
        {
            settingsButton.Hide();
        }

        private void OnShowShop()
        {
            settingsButton.Hide();
        }

        private void OnHideShop()
        {
            settingsButton.Show();
        }

        private void OnDestroy()
        {
            this.GetComponent<UIScreenDependant>().onPositionCalculated -= this.OnPositionCalculated;
            if (PersistentSingleton<GameStateManager>.instance != null)
            {
                PersistentSingleton<GameStateManager>.instance.onStateChanged -= OnStateChanged;
            }
            HUDShop.onShowShop -= OnShowShop;
            HUDShop.onHideShop -= OnHideShop;
            HUDQuitGame.onQuit -= OnQuit;

            instance = null;

            // The button was reparented in OnPositionCalculated, so it has to be destroyed
            // explicitly.
            Destroy(settingsButton.gameObject);
        }

        private IEnumerator MapCheck()
        {
            // When a screener is found, waits in one-second steps until its minmapTex is set;
            // otherwise waits a second and searches again. The loop ends only once a screener is
            // found.
            do
            {
                minimapScreener = (MinimapScreener)FindObjectOfType(typeof(MinimapScreener));
                if (minimapScreener)
                {
                    while (minimapScreener.minmapTex == null) {
                        yield return new WaitForSeconds(1.0f);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(1.0f);
                }
            } while (minimapScreener == null);
            // Copied once; later changes to minmapTex are not picked up.
            map.Texture = minimapScreener.minmapTex;
        }

        public void OnSettingsClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.Toggle();
        }
    }
}
