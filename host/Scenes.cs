// The start scenes, as code that creates what each scene holds (the engine's scene files are not here),
// in build order: the licence gate with LegalityCheck, which goes on to the next scene; "updater", with
// UpdateManager, its GUI and the managers it finds; "goToMain", which a finished match loads to come back
// to the next scene, "main", with the game's managers and its state machine. Serialized values that are
// data come from the settings file; references between the scenes' objects are set here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _GUI._Daikon.Common;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Screen;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using Assets._Debug;
using Assets._Manager;
using Assets.game;
using Assets.maps;
using MFramework;
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        public static void Register(Settings settings, bool headless)
        {
            RegisterResources(settings);
            PlayerLoop.RegisterScene(LoadSceneController.logoScene, () => new GameObject("LegalityCheck").AddComponent<LegalityCheck>());
            PlayerLoop.RegisterScene(LoadSceneController.updaterScene, () => Updater(settings));
            PlayerLoop.RegisterScene("goToMain", () => settings.Apply(new GameObject("GoToMain").AddComponent<LoadNextSceneInTime>()));
            PlayerLoop.RegisterScene("main", () => Main(settings, headless));
            // The common layout scenes. The unattended host's start has none: it goes to its room
            // without the menus' loading, and the common layout's load, once done, would take it to
            // LoadingMenu (InitializingState's callback).
            if (!headless)
                foreach (LayoutType type in Enum.GetValues(typeof(LayoutType)))
                {
                    string common = type + "_LayoutCommon";
                    PlayerLoop.RegisterScene(common, () => CommonLayout(settings, common));
                }
        }

        // The prefabs the scenes load from the resources: the build's info, and the arrow a skill is
        // drawn with (blank art).
        public static void RegisterResources(Settings settings)
        {
            GameObject buildInfo = PlayerLoop.CreatePrefab("BuildInfo");
            settings.Apply(buildInfo.AddComponent<BuildInfo>());
            Resources.Register("BuildInfo", buildInfo);
            Resources.Register("DrawingArrow", PlayerLoop.CreatePrefab("DrawingArrow"));
        }

        static T Add<T>(Settings settings, string name = null) where T : Component
        {
            return settings.Apply(new GameObject(name ?? typeof(T).Name).AddComponent<T>());
        }

        static T Child<T>(Component parent, string name) where T : Component
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child.AddComponent<T>();
        }

        static dfButton Button(Settings settings, Component parent, string name)
        {
            dfButton button = settings.Apply(Child<dfButton>(parent, name));
            button.gameObject.AddComponent<ControlNavigation>();
            return button;
        }

        // A blank mark a boost shows on its target.
        static BoostVisual BoostMark(string name)
        {
            BoostVisual mark = PlayerLoop.CreatePrefab(name).AddComponent<BoostVisual>();
            mark.partToVisualDeactivate = new GameObject("Part");
            mark.partToVisualDeactivate.transform.parent = mark.transform;
            return mark;
        }

        static void Updater(Settings settings)
        {
            UpdateManager updater = Add<UpdateManager>(settings);
            DontDestroyUpdaterGUI gui = Add<DontDestroyUpdaterGUI>(settings, "UpdaterGUI");
            gui.gameObject.AddComponent<dfGUIManager>();
            gui.gameObject.AddComponent<dfLanguageManager>();
            dfPanel container = Child<dfPanel>(gui, "Container");
            updater.guiContainers = new List<GameObject> { container.gameObject };
            updater.progressBarPanel = Child<dfPanel>(container, "ProgressBarPanel");
            updater.progressBar = Child<dfProgressBar>(updater.progressBarPanel, "ProgressBar");
            updater.progressLabel = Child<dfLabel>(updater.progressBarPanel, "ProgressLabel");
            updater.labelDownloading = Child<dfLabel>(container, "LabelDownloading");
            updater.labelSize = Child<dfLabel>(container, "LabelSize");
            updater.labelLoading = Child<dfLabel>(container, "LabelLoading");
            updater.labelIncompatible = Child<dfLabel>(container, "LabelIncompatible").gameObject;
            updater.labelIncompatible.SetActive(false);

            // The updater's popup, which UpdateManager shows before the layouts are loaded.
            Popup(settings, gui);

            Add<LanguageManager>(settings);
            Add<FileDownloader>(settings);
            Add<QualityManager>(settings);
        }

        // A popup with its dialog, as the updater scene and the common layout hold one.
        static UIPopup Popup(Settings settings, Component parent)
        {
            UIPopup popup = Child<dfPanel>(parent, "Popup").gameObject.AddComponent<UIPopup>();
            popup.Dialog = Child<dfPanel>(popup, "Dialog").gameObject.AddComponent<UIDialog>();
            popup.Dialog.textMessage = Child<dfLabel>(popup.Dialog, "Message");
            popup.Dialog.buttonLeft = Button(settings, popup.Dialog, "ButtonLeft");
            popup.Dialog.buttonCenter = Button(settings, popup.Dialog, "ButtonCenter");
            popup.Dialog.buttonRight = Button(settings, popup.Dialog, "ButtonRight");
            popup.Dialog.FullScreenBackground = Child<dfPanel>(popup, "FullScreenBackground");
            popup.Dialog.preloader = Child<dfSprite>(popup.Dialog, "Preloader").gameObject;
            return popup;
        }

        // The script's controls and objects as its layout holds them, blank: each control, engine
        // component or object (a panel) its fields name and that is not set yet is a child of its own.
        public static T Fill<T>(T script) where T : Component
        {
            foreach (FieldInfo field in script.GetType().GetFields())
            {
                Type type = field.FieldType == typeof(GameObject) ? typeof(dfPanel) : field.FieldType;
                if (field.IsStatic || field.GetValue(script) != null || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)
                    || !typeof(dfControl).IsAssignableFrom(type) && type.Assembly != typeof(Component).Assembly)
                    continue;
                GameObject child = new GameObject(field.Name);
                child.transform.parent = script.transform;
                Component part = type == typeof(Transform) ? child.transform : child.AddComponent(type);
                field.SetValue(script, field.FieldType == typeof(GameObject) ? (object)child : part);
            }
            return script;
        }

        // A GUI element of a layout on a panel of its own, filled, awake once its setup is done.
        public static T Control<T>(GameObject parent, Action<T> setup = null) where T : Component
        {
            GameObject element = new GameObject(typeof(T).Name);
            element.SetActive(false);
            element.transform.parent = parent.transform;
            element.AddComponent<dfPanel>();
            T component = Fill(element.AddComponent<T>());
            if (setup != null)
                setup(component);
            element.SetActive(true);
            return component;
        }

        // The GUI layout scenes LayoutManager loads from the asset bundles hold the GUI's art, which
        // is not here: the common one is a blank placeholder with what the states reach in it, the
        // popup and the loading screen with three player slots a team.
        public static UICommonLayout CommonLayout(Settings settings, string name)
        {
            GameObject root = new GameObject(name);
            root.SetActive(false);
            root.AddComponent<dfGUIManager>().RenderCamera = GUIManager.instance.guiCamera;
            root.AddComponent<dfInputManager>();
            UICommonLayout layout = root.AddComponent<UICommonLayout>();
            layout.popup = Popup(settings, layout);
            layout.dialog = layout.popup.Dialog;
            Action<UIGameLoadingScreen> slots = screen =>
            {
                screen.westTeamSlots = Enumerable.Range(0, 3).Select(i => Control<UILoadingScreenPlayerSlot>(screen.gameObject)).ToList();
                screen.eastTeamSlots = Enumerable.Range(0, 3).Select(i => Control<UILoadingScreenPlayerSlot>(screen.gameObject)).ToList();
            };
            Control<UILoadingScreen>(root, loading =>
            {
                loading.gameLoadingScreen43 = Control(loading.gameObject, slots);
                loading.gameLoadingScreen169 = Control(loading.gameObject, slots);
            });
            root.SetActive(true);
            return layout;
        }

        // A prefab or object whose art is not here: its renderer draws nothing.
        public static GameObject Blank(GameObject mark)
        {
            mark.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            return mark;
        }

        // The managers a unit's spawn reaches: the data packages, the entities, their effects (blank
        // art), the skills and the shops.
        static void EntityManagers(Settings settings)
        {
            Add<DataLoader>(settings);
            Add<DataPackageManager>(settings);
            Add<EntityManager>(settings);
            EffectManager effects = Add<EffectManager>(settings);
            effects.levelUpPrefab = PlayerLoop.CreatePrefab("LevelUp").AddComponent<SimpleEffect>();
            effects.armorCrushPrefab = BoostMark("ArmorCrush");
            effects.mResistCrushPrefab = BoostMark("MResistCrush");
            effects.bloodPrefab = PlayerLoop.CreatePrefab("Blood");
            effects.goldPrefab = PlayerLoop.CreatePrefab("Gold");
            effects.inGameEffects = new[] { new Material((Shader)null) };
            effects.distortionCameraPrefab = PlayerLoop.CreatePrefab("Distortion").AddComponent<Camera>();
            Add<SkillManager>(settings).skillPrefab = PlayerLoop.CreatePrefab("Skill").AddComponent<Skill>();
            Add<ShopManager>(settings);
        }

        public static void Main(Settings settings, bool headless)
        {
            DontDestroyGUI gui = Add<DontDestroyGUI>(settings, "GUI");
            gui.gameObject.AddComponent<dfGUIManager>();
            gui.gameObject.AddComponent<dfLanguageManager>();
            GUIManager guiManager = Add<GUIManager>(settings);
            guiManager.guiCamera = Child<Camera>(gui, "GUI Camera");
            guiManager.guiContainer = gui.transform;
            Add<LayoutManager>(settings);

            Add<LogCatcher>(settings);
            Add<DebugConsole>(settings);
            Add<DebugManager>(settings);
            Add<InitDataManager>(settings);
            Add<ServiceManager>(settings);
            Add<PlayerManager>(settings);
            NetworkManager network = Add<NetworkManager>(settings);
            network.MasterServerAdress = (string)settings.Server("photon")["master"];
            // The chat client: it connects once the player's name is set.
            Add<XmppClient>(settings);
            Add<SocialManager>(settings);
            Add<InAppPurchaseManager>(settings);
            AudioManager audio = Add<AudioManager>(settings);
            audio.categoryGUI = ScriptableObject.CreateInstance<AudioCategory>();
            audio.categoryMusic = ScriptableObject.CreateInstance<AudioCategory>();
            audio.categorySounds = ScriptableObject.CreateInstance<AudioCategory>();
            audio.categoryVoiceovers = ScriptableObject.CreateInstance<AudioCategory>();
            audio.categoryAnnouncer = ScriptableObject.CreateInstance<AudioCategory>();
            audio.emitterGUI = Child<AudioEmitter>(audio, "GUI");
            audio.emitterMusic = Child<AudioEmitter>(audio, "Music");
            audio.emitterSounds = Child<AudioEmitter>(audio, "Sounds");
            audio.emitterAnnouncer = Child<AudioEmitter>(audio, "Announcer");
            Add<MapManager>(settings);
            Add<FileUploader>(settings);
            Add<BotManager>(settings);
            Add<AvatarManager>(settings);
            Add<AchievementManager>(settings);
            Add<NotificationManager>(settings);
            Add<AdManager>(settings);
            Add<VibrationManager>(settings);
            Add<Crashlytics>(settings);
            Add<BattleLogger>(settings);
            Add<TextureManager>(settings);
            Add<UIColors>(settings);
            Add<QuestManager>(settings);
            Add<BundleManager>(settings);
            Add<PoolForEnTities>(settings);
            Add<SpawnManager>(settings);
            EntityManagers(settings);
            SelectionManager selection = Add<SelectionManager>(settings);
            selection.selectionAllyPrefab = Blank(PlayerLoop.CreatePrefab("Ally")).transform;
            selection.selectionEnemyPrefab = Blank(PlayerLoop.CreatePrefab("Enemy")).transform;
            selection.selectionInactivePrefab = Blank(PlayerLoop.CreatePrefab("Inactive")).transform;
            Add<SilhouetteController>(settings).outlineMaterial = new Material((Shader)null);
            Add<DrawSkillCatcher>(settings);
            PingTargetManager ping = Add<PingTargetManager>(settings);
            ping.arrowPrefab = PlayerLoop.CreatePrefab("PingArrow").transform;
            ping.pingMinimapPrefab = Blank(PlayerLoop.CreatePrefab("PingMark")).transform;

            GameStates states = Add<GameStates>(settings);
            List<GameStateItem> items = new List<GameStateItem>();
            foreach (GameStateType type in Enum.GetValues(typeof(GameStateType)))
                if (type != GameStateType.None)
                {
                    GameObject state = new GameObject(type + "State");
                    state.transform.parent = states.transform;
                    items.Add(new GameStateItem { Type = type, State = (GameState)state.AddComponent(typeof(GameState).Assembly.GetType(type + "State")) });
                }
            states.stateItems = items.ToArray();
            Add<GameStateManager>(settings);
            Add<UIMenuManager>(settings);
            Add<TutorialManager>(settings);

            // GameManager.Start enters the state machine, so it starts after the managers it uses.
            Add<GameManager>(settings);
            if (headless)
                Add<HeadlessMasterClient>(settings);
        }
    }
}
