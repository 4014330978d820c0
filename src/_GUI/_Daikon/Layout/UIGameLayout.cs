/*
 * HUD layout for a running game that holds references to every HUD panel, sets the map's music,
 * positions HUD elements from a saved preset and offers show, hide and debug outline toggles. On
 * Awake it replaces the music events of the AudioEvents component under this layout with the
 * current map's theme. On Start it reads the preset id from PlayerPrefs and applies that preset's
 * placements to every HUDElement under a named layout object. HideHUD and ShowHUD switch
 * individual panels, and HUDBounts swaps interactive controls' sprites for a selection sprite and
 * back, using sprite names cached on first use.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._GUI._Daikon.HUD;
using _GUI._Daikon.HUD;
using Assets._Debug;
using Assets.maps;
using UnityEngine;
using System.Linq;

namespace _GUI._Daikon.Layout
{
    public class UIGameLayout : UILayout
    {
        public const string PlayerPrefHUDPresedIdName = "HUDPresetId";

        [System.Serializable]
        public class HUDMenuLayoutItem
        {
            public HUDMenuState hudMenuState;
            public HUDMenu hudMenuContainer;
        }

        public dfSprite ShopDPad;
        public dfGUIManager GUIManager;

        public HUDMenuLayoutItem[] hudMenuLayoutItems;
        public HUDFPS hudFPS;
        public HUDResults HudResults;
        public HUDPlayer HudPlayer;
        public HUDSkills HUDSkills;
        public HUDMiniMap HudMiniMap;
        public HUDLogs HUDLogs;
        public HUDQuickMessage HUDQuickMessage;
        public HUDShop HUDShop;
        public HUDTarget HudTarget;
        public HUDStats HUDStats;
        public HUDScore HudScore;
        public HUDRespawn HudRespawn;
        public HUDBlood HudBlood;
        public HUDUnits HudUnits;
        public HUDSkillTooltip HudSkillTooltip;
        public HUDCounter HudCounter;
        public HUDSummary HUDSummary;
        public HUDConsumables HudConsumables;
        public dfButton HUDShopButton;
        public GameObject hudShopButtonTutSupport;
        public ParticleSystem ShopButtonParticles;
        public HUDBoostQueue BoostQueue;
        public HUDConquest HudConquest;
        public HUDGameMessage HUDGameMessage;
        public HUDOptions HUDOptions;
        public HUDQuitGame HudQuit;

        public ChannelingHUDItem ChannelingHUDItem;

        public static UIGameLayout instance;

        public List<dfFont> HUDFonts;
        private int HUDPresetId;
        private GameObject[] hudBounds;
        /// <summary>
        /// Sprite shown on every recorded control while outline mode is on.
        /// </summary>
        private string selectionSpriteName = "item-selection";
        private bool _hudBounds;
        /// <summary>
        /// Original sprite name per control, filled once by InitializeControlBoundsSave.
        /// </summary>
        Dictionary<dfControl, string> controlTextures;
        private List<dfControl> dfControls;
        private bool _initControlBoundsSave;
        /// <summary>
        /// instance is set on construction and cleared in OnDestroy only if it still points here,
        /// so destroying an older layout does not clear a newer one.
        /// </summary>
        public UIGameLayout()
        {
            instance = this;
        }
        #region Awake

        protected override void Awake()
        {
            base.Awake();
            LoadMusicForMap();
        }

        private void LoadMusicForMap()
        {
            // AudioEvents here is the inherited property, so this replaces the whole music table
            // of the AudioEvents component under this layout with one GAME_THEME entry loaded from
            // Resources/Music by the last loaded map's musicFileName; if the asset is missing or
            // not an AudioEvent the entry holds null.
            AudioEvents.eventsMusic = new[]
                {
                    new AudioEvents.MusicEvent
                        {
                            audioEvent =
                                Resources.Load("Music/" + MapManager.instance.LastLoadedMap.musicFileName, typeof (AudioEvent)) as AudioEvent,
                            audioCode = MusicAudioEventCode.GAME_THEME
                        }
                };
        }
        #endregion
        private void Start()
        {
            StartCoroutine(SetupHUDPreset(GetSelectedPreset()));
        }
        /// <summary>
        /// Runs once and records the current sprite name of each interactive panel, button, sprite,
        /// sliced sprite and tiled sprite under this layout so HUDBounts can restore them; types
        /// are matched exactly, so subclasses of these controls are not recorded.
        /// </summary>
        private void InitializeControlBoundsSave()
        {
            if (_initControlBoundsSave)
            {
                return;
            }
            dfControls = GetComponentsInChildren<dfControl>().ToList();
            controlTextures = new Dictionary<dfControl, string>();
            foreach (var control in dfControls)
            {
                if (control.IsInteractive)
                {
                    if (control.GetType() == typeof(dfPanel))
                    {
                        var panel = control as dfPanel;
                        controlTextures.Add(control, panel.BackgroundSprite);
                    }
                    else if (control.GetType() == typeof(dfButton))
                    {
                        var button = control as dfButton;
                        controlTextures.Add(control, button.BackgroundSprite);
                    }
                    else if (control.GetType() == typeof(dfSprite))
                    {
                        var sprite = control as dfSprite;
                        controlTextures.Add(control, sprite.SpriteName);
                    }
                    else if (control.GetType() == typeof(dfSlicedSprite))
                    {
                        var slice = control as dfSlicedSprite;
                        controlTextures.Add(control, slice.SpriteName);
                    }
                    else if (control.GetType() == typeof(dfTiledSprite))
                    {
                        var tile = control as dfTiledSprite;
                        controlTextures.Add(control, tile.SpriteName);
                    }
                }
            }
            _initControlBoundsSave = true;
        }
        /// <summary>
        /// Each call flips the outline mode: on the first call every recorded control shows the
        /// selection sprite, on the second each gets its cached name back, and the returned text
        /// reports the new state.
        /// </summary>
        private object HUDBounts(params string[] args)
        {
            _hudBounds = !_hudBounds;

            InitializeControlBoundsSave();

            foreach (var kvp in controlTextures)
            {
                var control = kvp.Key;
                if (control.GetType() == typeof(dfPanel))
                {
                    var panel = control as dfPanel;
                    panel.BackgroundSprite = _hudBounds ? selectionSpriteName : controlTextures[control];
                }
                else if (control.GetType() == typeof(dfButton))
                {
                    var button = control as dfButton;
                    button.BackgroundSprite = _hudBounds ? selectionSpriteName : controlTextures[control];
                }
                else if (control.GetType() == typeof(dfSprite))
                {
                    var sprite = control as dfSprite;
                    sprite.SpriteName = _hudBounds ? selectionSpriteName : controlTextures[control];
                }
                else if (control.GetType() == typeof(dfSlicedSprite))
                {
                    var slice = control as dfSlicedSprite;
                    slice.SpriteName = _hudBounds ? selectionSpriteName : controlTextures[control];
                }
                else if (control.GetType() == typeof(dfTiledSprite))
                {
                    var tile = control as dfTiledSprite;
                    tile.SpriteName = _hudBounds ? selectionSpriteName : controlTextures[control];
                }
            }

            return "Display hudbounds: " + _hudBounds;
        }
        const string LayoutGameGameObjectName = "iPad3_LayoutGame";

        /// <summary>
        /// Rejects a negative id, one beyond the preset list, or a missing or empty list with a
        /// warning; no yield precedes the work, so when started from Start the setup finishes
        /// inside that call.
        /// </summary>
        public IEnumerator SetupHUDPreset(int id)
        {
            if (id < 0 || InitDataManager.instance.HudPresets == null || id >= InitDataManager.instance.HudPresets.Count || InitDataManager.instance.HudPresets.Count <= 0)
            {
                Debug.LogWarning("Couldn't find hud preset.");
                yield break;
            }

            var hudPlacementList = new List<HUDPlacement>();
            hudPlacementList.AddRange(InitDataManager.instance.HudPresets[id].HUDPlacementList);

            // HUD elements are searched only under the object found by this exact name across the
            // scene.
            var layoutGameObject = GameObject.Find(LayoutGameGameObjectName);
            
            if (layoutGameObject == null)
            {
                DebugManager.LogError("Couldnt find layoutGameObject!", null, null);
                yield break;
            }

            SetupHUDElements(layoutGameObject, hudPlacementList);
        }

        private void SetupHUDElements(GameObject parentGameObject, List<HUDPlacement> hudPlacementList)
        {
            HUDPlacement placement = null;
            // Includes inactive elements and skips those without an Id; an element whose Id has no
            // entry in the preset receives a null placement, and on a duplicate Id the first entry
            // wins.
            foreach (var hudElement in parentGameObject.GetComponentsInChildren<HUDElement>(true))
            {
                if (hudElement != null && !string.IsNullOrEmpty(hudElement.Id))
                {
                    placement = hudPlacementList.FirstOrDefault(placement1 => placement1.Id.Equals(hudElement.Id));
                    Debug.Log("Found HUD ELEMENT IN INITDATA: " + hudElement.Id + " -> " + (placement != null));
                    hudElement.SetupHUDPlacement(placement);
                }
            }
        }

        static int GetSelectedPreset()
        {
            // PlayerPrefs.GetInt returns 0 when the key was never saved, so preset 0 is used by
            // default.
            return PlayerPrefs.GetInt(PlayerPrefHUDPresedIdName);
        }

        /// <summary>
        /// Returns the first item whose state matches, or null when none does.
        /// </summary>
        public HUDMenu GetHUDMenu(HUDMenuState state)
        {
            foreach (var item in hudMenuLayoutItems)
            {
                if (item.hudMenuState == state)
                {
                    return item.hudMenuContainer;
                }
            }
            return null;
        }

        /// <summary>
        /// Hides the panels but not the layout itself; HudConquest is checked because it may be
        /// unassigned or destroyed.
        /// </summary>
        public void HideHUD()
        {
            Debug.LogError("hide hud game");
            hudFPS.Hide();
            HudResults.Hide();
            HudPlayer.Hide();
            HUDSkills.Hide();
            HudMiniMap.Hide();
            HudConsumables.Hide();
            HudSkillTooltip.Hide();
            BoostQueue.Hide();
            HUDLogs.Hide();
            HUDStats.Hide();
            HUDShop.Hide();
            HUDGameMessage.Hide();
            if (HudConquest)
            {
                HudConquest.Hide();
            }
            HUDOptions.Hide();
        }

        #region OnDestroy

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (instance == this)
                instance = null;
        }

        #endregion

        /// <summary>
        /// Shows the layout object itself first, which reactivates it if it was hidden, then shows
        /// the core panels while forcing the tooltip, stats, game message, conquest and options
        /// panels hidden.
        /// </summary>
        public void ShowHUD()
        {
            Debug.LogError("show hud game");
            this.Show();
            this.hudFPS.Show();
            this.HudResults.Show();
            this.HudPlayer.Show();
            this.HUDSkills.Show();
            this.HudMiniMap.Show();
            this.HUDLogs.Show();
            this.HudConsumables.Show();
            this.HudSkillTooltip.Hide();
            this.HUDStats.Hide();
            this.BoostQueue.Show();
            this.HUDGameMessage.Hide();
            if (HudConquest)
            {
                HudConquest.Hide();
            }
            this.HUDOptions.Hide();
        }
    }
}
