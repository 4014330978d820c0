/*
 * Keeps the player's mutagen holdings and mutagen slot trees on the client. Initialize starts the
 * Init coroutine, which waits frame by frame for ServiceManager, calls InitMutagens, then waits
 * for the definition, user-mutagen and init-data flags before setting _isInited. Holdings live in
 * UserMutagens, a Hashtable from Mutagen to int count: SetUserMutagens rebuilds it from the
 * definitions at count zero and adds converted server mutagens, while the increase and reduce
 * methods change counts by Id and raise the quantity delegates. Trees are found by Id, one can be
 * made active, and the active one can be summed into Statistics.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Text;
using Assets._Mutagens;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets;
using Assets._Common;
using Assets._Shop;
using Assets._Mutagens.New;
using Mutagen = Galmetec.ServerEngine.Client.Model.Mutagen;

namespace Assets._Manager
{
    public class MutagenManager : Singleton<MutagenManager>
    {
        /// <summary>
        /// Keys are Mutagen objects and values boxed ints; the quantity methods match keys by Id,
        /// not by reference.
        /// </summary>
        public System.Collections.Hashtable UserMutagens { get { return _userMutagens; } }
        private System.Collections.Hashtable _userMutagens = new System.Collections.Hashtable(); // Mutagen, Count.

        /// <summary>
        /// Page trees; GetMutagenTree and SetActiveMutagenSlotTree search them by tree Id, not by
        /// list position.
        /// </summary>
        public List<MutagenSlotsTree> MutagenSlotTrees { get { return _mutagenSlotTrees; } private set { _mutagenSlotTrees = value; } }
        private List<MutagenSlotsTree> _mutagenSlotTrees = new List<MutagenSlotsTree>();

        public bool IsInited { get { return _isInited; } }
        public MutagenSlotsTree ActiveMutagenSlotTree { get { return _activeMutagenSlotTree; } private set { _activeMutagenSlotTree = value; } }
        /// <summary>
        /// Counts the trees held, whatever their Ids.
        /// </summary>
        public int NumberOfMutagenPages { get { return _mutagenSlotTrees.Count; } }

        private MutagenSlotsTree _activeMutagenSlotTree;

        private const int DatabasePageIdOffset = 1;
        public const int MaxNumberOfMutagenPages = 20;
        public const int MaxNumberOfFreeMutagenPages = 20;

        /// <summary>
        /// These load flags are static, so every instance shares them and they outlive a single
        /// manager object.
        /// </summary>
        private static bool _isInited = false;
        private static bool _loadedMutagenPages = false;
        private static bool _loadedUserMutagens = false;
        private static bool _loadedMutagenDefs = false;

        /// <summary>
        /// Multicast delegates filled by the Add and Remove methods below; each stays null until
        /// something subscribes.
        /// </summary>
        private UserMutagenChanged _refresMutagensDelegate;
        private AddedUserMutagenPage _mutagenPageAddedDelegate;

        private ReducedMutagenQuantity _reducedMutagenQuantity;
        private RiseMutagenQuantity _riseMutagenQuantity;

        /// <summary>
        /// Names StringToColor can match; any other name maps to None.
        /// </summary>
        private static readonly MutagenColor[] AvilableColors = new[]
        {
            MutagenColor.None,
            MutagenColor.Blue,
            MutagenColor.Green,
            MutagenColor.Orange,
            MutagenColor.Purple,
            MutagenColor.Red,
            MutagenColor.White,
            MutagenColor.Yellow
        };

        /// <summary>
        /// Does nothing once _isInited is set; until then each call starts another Init coroutine.
        /// </summary>
        public void Initialize()
        {
            if (!_isInited)
                StartCoroutine(Init());
        }

        IEnumerator Init()
        {
            // Polls at the end of each frame until a ServiceManager instance exists.
            while (PersistentSingleton<ServiceManager>.instance == null)
            {
                yield return new WaitForEndOfFrame();
            }

            InitMutagens();

            // Keeps polling once per frame until the definition, user-mutagen and init-data flags
            // are all true at once.
            while (!LoadedMutagenDefs || !LoadedUserMutagens || !InitDataMutagensLoaded)
            {
                yield return new WaitForEndOfFrame();
            }

            _isInited = true;
        }

        private void InitMutagens()
        {
            // Assigning null to DbMutagenDefs stores an empty list, marks definitions loaded and
            // rebuilds _mutagenDefs empty; SetUserMutagens(null) then leaves UserMutagens empty,
            // marks it loaded and fires the refresh delegate.
            if (!_loadedMutagenDefs || _dbMutagenDefs == null)
            {
                DbMutagenDefs = null;
                SetUserMutagens(null);
            }
        }

        #region Delegates

        public delegate void UserMutagenChanged();

        /// <summary>
        /// += works on a null delegate, so the first subscriber needs no special case; the other
        /// Add methods below follow the same pattern.
        /// </summary>
        public void AddRefresUserMutagensDelegate(UserMutagenChanged dele)
        {
            _refresMutagensDelegate += dele;
        }

        /// <summary>
        /// Removal is skipped while nothing is subscribed; the other Remove methods below do the
        /// same.
        /// </summary>
        public void RemoveRefreshUserMutagensDelegate(UserMutagenChanged dele)
        {
            if (_refresMutagensDelegate != null)
            {
                _refresMutagensDelegate -= dele;
            }
        }

        public delegate void AddedUserMutagenPage(MutagenSlotsTree mutagenSlotsTree);

        public void AddMutagenPageAddedDelegate(AddedUserMutagenPage dele)
        {
            _mutagenPageAddedDelegate += dele;
        }

        public void RemoveMutagenPageAddedDelegate(AddedUserMutagenPage dele)
        {
            if (_mutagenPageAddedDelegate != null)
            {
                _mutagenPageAddedDelegate -= dele;
            }
        }

        public delegate void ReducedMutagenQuantity(Assets._Mutagens.New.Mutagen mutagen);

        public void AddReduceMutagenQuantityDelegate(ReducedMutagenQuantity dele)
        {
            _reducedMutagenQuantity += dele;
        }

        public void RemoveReduceMutagenQuantityDelegate(ReducedMutagenQuantity dele)
        {
            if (_reducedMutagenQuantity != null)
            {
                _reducedMutagenQuantity -= dele;
            }
        }

        public delegate void RiseMutagenQuantity(Assets._Mutagens.New.Mutagen mutagen);

        public void AddRiseMutagenQuantityDelegate(RiseMutagenQuantity dele)
        {
            _riseMutagenQuantity += dele;
        }

        public void RemoveRiseMutagenQuantityDelegate(RiseMutagenQuantity dele)
        {
            if (_riseMutagenQuantity != null)
            {
                _riseMutagenQuantity -= dele;
            }
        }

        #endregion

        #region PaseOperations

        /// <summary>
        /// Returns null for null input, otherwise a new Mutagen built by the parameterless
        /// constructor.
        /// </summary>
        public Assets._Mutagens.New.Mutagen ParseDataBaseMutagenToGameMutagen(Mutagen sMutagen)
        {
            if (sMutagen == null)
                return null;
            Assets._Mutagens.New.Mutagen mutagen = new Assets._Mutagens.New.Mutagen();
            return mutagen;
        }

        

        /// <summary>
        /// Copies only the mutagen's Id value into DefId.
        /// </summary>
        private Mutagen ParseGameMutagenToDataBaseMutagen(Assets._Mutagens.New.Mutagen mutagen)
        {
             Mutagen serverMutagen = new Mutagen();
             serverMutagen.DefId = mutagen.Id.Value;
             return serverMutagen;
        }

        

        /// <summary>
        /// Returns the underlying integer of the Tier enum.
        /// </summary>
        public int MutagenTierToDataBaseTier(Assets._Mutagens.New.Mutagen mutagen)
        {
            return (int)mutagen.Tier;
        }



        #endregion

        #region EncodeDecode

        /// <summary>
        /// Resets every definition to count 0 first, so definitions the user lacks still appear as
        /// keys, then sends each non-null converted server mutagen through AddMutagen. It relies on
        /// _mutagenDefs having been built by the DbMutagenDefs setter.
        /// </summary>
        public void SetUserMutagens(List<Mutagen> mutagens)
        {
            if (mutagens == null)
            {
                mutagens = new List<Mutagen>();
            }

            List<Assets._Mutagens.New.Mutagen> mutagensToAdd = new List<Assets._Mutagens.New.Mutagen>();
            _userMutagens.Clear();

            foreach (var mutagen in _mutagenDefs)
            {
                if (mutagen != null)
                {
                    // Hashtable.Add throws ArgumentException if an equal key is already present,
                    // so each definition may appear only once.
                    _userMutagens.Add(mutagen, 0);
                }
            }

            foreach (var mutagen in mutagens)
            {
                Assets._Mutagens.New.Mutagen convertedMutagen = ParseDataBaseMutagenToGameMutagen(mutagen);
                if (convertedMutagen != null)
                {
                    mutagensToAdd.Add(convertedMutagen);
                }
            }

            foreach (var mutagen in mutagensToAdd)
            {
                AddMutagen(mutagen);
            }

            // Set before the refresh delegate fires, so listeners see the loaded state.
            LoadedUserMutagens = true;
            if (_refresMutagensDelegate != null)
            {
                _refresMutagensDelegate();
            }
        }

        /// <summary>
        /// A mutagen whose Id matches an existing key raises that count without a GUI event;
        /// otherwise it becomes a new key with count 1.
        /// </summary>
        public void AddMutagen(Assets._Mutagens.New.Mutagen mutagen)
        {
            if (IncreaseMutagenQuantity(mutagen, false))
                return;

            UserMutagens.Add(mutagen, 1);
        }

        #endregion

        public Mutagen GetMutagenDefById(string id)
        {
            Mutagen mutagen;
            // Returns the first definition whose DefId equals id, or null when none does.
            mutagen = DbMutagenDefs.FirstOrDefault(item => item.DefId.Equals(id));

            return mutagen;
        }

        public MutagenSlotsTree GetRandomTree()
        {
            // Always uses the tree with Id 1 and fills it with random mutagens, so that tree must
            // exist.
            MutagenSlotsTree tree = GetMutagenTree(1);

            GenerateRandomTestTree(tree);

            return tree;
        }

        /// <summary>
        /// index is a tree Id; an unknown Id leaves the active tree unchanged and returns null.
        /// </summary>
        public MutagenSlotsTree SetActiveMutagenSlotTree(int index)
        {
            var mutagenSlot = GetMutagenTree(index);
            if (mutagenSlot != null)
            {
                _activeMutagenSlotTree = mutagenSlot;
            }

            return mutagenSlot;
        }

        private void GenerateRandomTestTree(MutagenSlotsTree root)
        {
            Assets._Mutagens.New.Mutagen mutagen = null;
            System.Random r = new System.Random();
            AddMutagenMessage message;


            List<Assets._Mutagens.New.Mutagen> mutagenBasics = GetMutagensFromTier(MutagenTier.Basic);
            // Slots 4 to 9 get random Basic mutagens, slots 1 to 3 Advanced ones and slot 0 a
            // PeakOfEvolution one, each drawn from UserMutagens keys of that tier; an empty tier
            // list makes the indexing throw.
            for (int i = 4; i <= 9; i++)
            {
               
                message = root.AddMutagen(i, mutagenBasics[r.Next(mutagenBasics.Count)], out mutagen);
                DebugManager.Log("" + message);
            }

            List<Assets._Mutagens.New.Mutagen> mutagenAdvanceds = GetMutagensFromTier(MutagenTier.Advanced);
            for (int i = 1; i <= 3; i++)
            {
                message = root.AddMutagen(i, mutagenAdvanceds[r.Next(mutagenAdvanceds.Count)], out mutagen);
                DebugManager.Log("" + message);
            }

            List<Assets._Mutagens.New.Mutagen> mutagenPeaks = GetMutagensFromTier(MutagenTier.PeakOfEvolution);
            message = root.AddMutagen(0, mutagenPeaks[r.Next(mutagenPeaks.Count)], out mutagen);
        }

        public static MutagenColor StringToColor(string colorName)
        {
            var color = MutagenColor.None;
            // Compares enum names exactly and case-sensitively: "Red" gives Red, "red" gives None.
            foreach (MutagenColor mutagenColor in AvilableColors)
            {
                if (mutagenColor.ToString() == colorName)
                    return mutagenColor;
            }
            return color;
        }

        public static string ColorToString(MutagenColor color)
        {
            return color.ToString();
        }

        void PrintMutagenTree(MutagenSlotsTree mutTree)
        {
            DebugManager.Log("Mutagens test!");

            // Starts at slot 0 and recurses depth-first through each slot's Children.
            if (mutTree != null)
                PrintMutagenData(mutTree.GetSlotById(0));
        }

        void PrintMutagenData(MutagenSlot mutagenSlot)
        {
            DebugManager.Log( "Mutagen slot id: " + mutagenSlot.Id
                        + "|mutagen slot color: " + mutagenSlot.Color
                        + "| mutagen name: " + (mutagenSlot.Mutagen != null ? mutagenSlot.Mutagen.Name : "NULL")
                        + "| mutagen color: " + (mutagenSlot.Mutagen != null ? ColorToString(mutagenSlot.Mutagen.Color) : "NULL")
                        + "| Child combine color: " + mutagenSlot.MixColors()
                        + "| " + (mutagenSlot.MatchingBonus != null ? " Matching bonus!|" : string.Empty)
                        + (mutagenSlot.IsMutagenActive ? " Effect is Active!|" : string.Empty));

            foreach (MutagenSlot childMutSlot in mutagenSlot.Children)
            {
                PrintMutagenData(childMutSlot);
            }
        }

        public MutagenSlotsTree GetMutagenTree(int id)
        {
            // Linear search that returns the first tree with the Id, or null.
            foreach (MutagenSlotsTree tree in MutagenSlotTrees)
            {
                if (tree.Id == id)
                {
                    return tree;
                }
            }
            return null;
        }

        public int GetActiveMutagenTreeId()
        {
            // Reports 0 when no tree is active.
            return _activeMutagenSlotTree != null ? _activeMutagenSlotTree.Id : 0;
        }

        #region Properties!

        #region Primitives Properties
        public bool LoadedMutagenPages
        {
            get { return _loadedMutagenPages; }
            private set { _loadedMutagenPages = value; }
        }

        public bool LoadedUserMutagens
        {
            get { return _loadedUserMutagens; }
            private set { _loadedUserMutagens = value; }
        }

        public bool InitDataMutagensLoaded
        {
            get { return false; }
        }

        public List<Mutagen> DbMutagenDefs
        {
            get
            {
                return _dbMutagenDefs;
            }
            set
            {
                // Null becomes an empty list; the setter also marks definitions loaded and
                // rebuilds _mutagenDefs with one converted entry per definition, where a null
                // definition adds a null entry that SetUserMutagens skips.
                _dbMutagenDefs = value != null ? value : new List<Mutagen>();
                LoadedMutagenDefs = true;

                _mutagenDefs = new List<Assets._Mutagens.New.Mutagen>();

                foreach (var mutagen in _dbMutagenDefs)
                {
                    _mutagenDefs.Add(ParseDataBaseMutagenToGameMutagen(mutagen));
                }
            }
        }

        private List<Mutagen> _dbMutagenDefs;
        private List<Assets._Mutagens.New.Mutagen> _mutagenDefs;

        public bool LoadedMutagenDefs
        {
            get { return _loadedMutagenDefs; }
            private set { _loadedMutagenDefs = value; }
        }

        #endregion

        #endregion

        private List<Assets._Mutagens.New.Mutagen> GetMutagensFromTier(MutagenTier tier)
        {
            List<Assets._Mutagens.New.Mutagen> result = new List<Assets._Mutagens.New.Mutagen>();

            // Scans every held key, including definitions seeded at count 0.
            foreach (DictionaryEntry key in UserMutagens)
            {
                Assets._Mutagens.New.Mutagen mutagen = (Assets._Mutagens.New.Mutagen)key.Key;
                if (mutagen.Tier == tier)
                {
                    result.Add(mutagen);
                }
            }

            return result;
        }

        #region Encode - Decode

        public static string PackMutagens(List<Assets._Mutagens.New.Mutagen> list)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var mutagen in list)
            {
                // Each id is followed by ';', so ids A and B pack to "A;B;".
                stringBuilder.Append(mutagen.Id.Value).Append(";");
            }

            return stringBuilder.ToString();
        }

        public List<Assets._Mutagens.New.Mutagen> UnPackMutagens(string data)
        {
            List<Assets._Mutagens.New.Mutagen> list = new List<Assets._Mutagens.New.Mutagen>();
            // RemoveEmptyEntries drops the empty piece after the trailing ';', so "A;B;" splits
            // into A and B.
            var splittedData = data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var split in splittedData)
            {

            }

            return list;
        }
        #endregion

        public void ClearSlots(MutagenSlotsTree tree)
        {
            tree.Clear();
        }

        public void ReduceMutagenQuantity(Assets._Mutagens.New.Mutagen mutagen, bool updateGUI)
        {
            if (mutagen == null)
                return;

            // Matches on Id with both sides non-null, lowers that key's count by one and stops at
            // the first match; the delegate fires only when updateGUI is true and a subscriber
            // exists.
            foreach (Assets._Mutagens.New.Mutagen key in UserMutagens.Keys)
            {
                if (key.Id != null && mutagen.Id != null && key.Id == mutagen.Id)
                {
                    UserMutagens[key] = ((int)UserMutagens[key] - 1);
                    if (updateGUI)
                        if(_reducedMutagenQuantity != null)
                        _reducedMutagenQuantity(mutagen);
                    break;
                }
            }
        }

        public bool IncreaseMutagenQuantity(Assets._Mutagens.New.Mutagen mutagen, bool updateGUI)
        {
            // Returns true after raising the first key whose Id equals the mutagen's, and false
            // when none matches, which lets AddMutagen insert a new key.
            foreach (Assets._Mutagens.New.Mutagen key in UserMutagens.Keys)
            {
                if (key.Id == mutagen.Id)
                {
                    UserMutagens[key] = ((int)UserMutagens[key] + 1);
                    if (updateGUI && _riseMutagenQuantity != null)
                    {
                        _riseMutagenQuantity(mutagen);
                    }

                    return true;
                }
            }

            return false;
        }

        public Statistics GetMutagenTreeAsStatistics()
        {
            // With no active tree there is nothing to sum, so null is returned instead of empty
            // Statistics.
            if (ActiveMutagenSlotTree == null)
            {
                return null;
            }

            Statistics activeMutagenStats = new Statistics();
            List<Assets._Mutagens.New.Mutagen> mutagens = ActiveMutagenSlotTree.GetActiveMutagensList();

            // Every mutagen in the active list adds its statistics to the total.
            for (int i = 0; i < mutagens.Count; ++i)
            {
                activeMutagenStats = Statistics.SumStats(mutagens[i].Statistics, activeMutagenStats, false);
            }

            return activeMutagenStats;
        }

        private void SumUpHeroStats(List<HeroStat> firstStatsList, List<HeroStat> secondStatsList)
        {
            // Adds the value and level-up value of each same-StatType entry in the second list
            // into the first list's entries in place; the second list is unchanged.
            foreach (HeroStat fStat in firstStatsList)
            {
                foreach (HeroStat sStat in secondStatsList)
                {
                    if (fStat.StatType == sStat.StatType)
                    {
                        fStat.StatValue += sStat.StatValue;
                        fStat.StatLevelUpValue += sStat.StatLevelUpValue;
                    }
                }
            }
        }

        public HeroStat ConvertMutagenToHeroStat(Assets._Mutagens.New.Mutagen mutagen)
        {
            return null;
        }

        public void UpdateMutagenInDataBase(MutagenSlotsTree mutagenSlotTree, Assets._Mutagens.New.Mutagen reduceMutagen, Assets._Mutagens.New.Mutagen riseMutagen)
        {
            // Makes the tree active by Id first, then raises the rise mutagen's count and lowers
            // the reduce mutagen's, each firing its GUI delegate.
            SetActiveMutagenSlotTree(mutagenSlotTree.Id);
            if (riseMutagen != null)
            {
                Debug.Log("Rise mutagen: " + riseMutagen.Name);
                IncreaseMutagenQuantity(riseMutagen, true);
            }
            if (reduceMutagen != null)
            {
                ReduceMutagenQuantity(reduceMutagen, true);
            }
        }
    }
}
