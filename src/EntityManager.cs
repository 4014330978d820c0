/*
 * Keeps one registry of live entities keyed by id, plus lists grouped by team, by team and type,
 * and by the team each entity is hostile to, so lookups read prepared lists instead of searching
 * the scene. AddEntityToList files an entity into every index, and RemoveEntityFromList takes it
 * out again. The getters read those lists and hand back an empty collection when a key is absent.
 * Start must run before any add, since it creates the indexes. Spawning is passed on to the
 * initializer or other managers, and death, hit, heal and score reports fan out to event
 * subscribers.
 */
#define DEBUG_CONSOLE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Controller;
using Assets._Controllable.Base;
using Assets._Manager;
using Assets._Network;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// This class serves a role as a place to store all entities. Its main function is to prevent multiple GetComponent calls and improve we can talk between entities
/// </summary>
public class EntityManager : Singleton<EntityManager> {
    public delegate void DeathEvent(IEntityControllable target, IAttackerControllable attacker, IEnumerable<HitInfo> assisters);
    public delegate void HitEvent(IEntityControllable target, IAttackerControllable attacker, float damage);
    public delegate void ScoreEvent(IHeroControllable hero);

    /// <summary>
    /// Maps entity id to Entity. It is the only index that rejects duplicate ids, and it is the one
    /// that Update, the console commands and GetEntity read.
    /// </summary>
    private Hashtable allEntities;
    private DictionaryTeam<List<Entity>> entitiesOfTeam;
    /// <summary>
    /// Indexed per team, then per type. It also holds a Team.Any entry that receives every entity
    /// of a type whatever its team, and GetEntitiesOfType(EType) reads that entry.
    /// </summary>
    private DictionaryTeam<DictionaryEType<List<Entity>>> entitiesOfType;
    /// <summary>
    /// Keyed by the team doing the looking: enemiesOfType[t][type] holds the entities for which
    /// IsEnemyTeam(t) is true, so a lookup with one's own team yields one's enemies.
    /// </summary>
    private DictionaryTeam<DictionaryEType<List<Entity>>> enemiesOfType;
    private EntityInitializer initializer = new EntityInitializer();
    /// <summary>
    /// Feeds generated ids. It starts at 1 and is post-incremented, so the first generated id
    /// passes 11 as its second argument.
    /// </summary>
    private int entitiesCounter = 1;

    public Transform teleportPrefab;

    /// <summary>
    /// Start reads these to fill the static skins table by SkinType.
    /// </summary>
    public Entity[] prefabs; // prefabs initialized through editor

    public DictionaryTeam<DictionaryEType<List<Vector3>>> spawn;
    /// <summary>
    /// Static lookup from SkinType byte value to prefab, sized to the number of SkinType names and
    /// cleared in OnDestroy.
    /// </summary>
    public static Entity[] skins;

    public event DeathEvent NotifyAboutDeathCallback;
    public event HitEvent NotifyAboutHitCallback;
    /// <summary>
    /// Reuses the hit signature, with the float carrying the amount healed.
    /// </summary>
    public event HitEvent NotifyAboutHealCallback;
    public event ScoreEvent ScoreChangeCallback;
 
    public void RegisterInitializer(EType eType, IInitializesEntity initer)
    {
        initializer.RegisterInitializer(eType, initer);
    }

    public Entity SpawnMasterEntity(Entity prefab, Vector3 position, Quaternion rotation, int id = 0)
    {
        return initializer.CreateLocalEntity(prefab, position, rotation, id);
    }

    public Entity SpawnSlaveEntity(EType eType, Hashtable data)
    {
        return initializer.CreateNetworkEntity(eType, data);
    }      

    /// <summary>
    /// Creates the indexes, so a call to AddEntityToList before Start would hit null fields. The
    /// component then turns itself off until the game state allows it.
    /// </summary>
    void Start() {
        allEntities = new Hashtable();
        entitiesOfTeam = new DictionaryTeam<List<Entity>>();
        entitiesOfType = new DictionaryTeam<DictionaryEType<List<Entity>>>();
        enemiesOfType = new DictionaryTeam<DictionaryEType<List<Entity>>>();

        skins = new Entity[Enum.GetNames(typeof(SkinType)).Length];
        foreach (Entity skin in prefabs)
        {
            // If two prefabs share a SkinType, the later one in the array is the one left in the
            // table.
            skins[(byte)skin.SkinType] = skin;
        }
        DebugConsole.RegisterCommand("getHeroValue", GetHeroValueCMD);
        DebugConsole.RegisterCommand("getHeroBoosts", GetHeroBoostsCMD);
        DebugConsole.RegisterCommand("morphHero", MorphHeroCMD);
        DebugConsole.RegisterCommand("debugMaterials", DebugMaterials);
        DebugConsole.RegisterCommand("stunall", StunAll);
        DebugConsole.RegisterCommand("snareall", SnareAll);
        DebugConsole.RegisterCommand("silenceall", SilenceAll);
        DebugConsole.RegisterCommand("knockupall", KnonckupAll);
        DebugConsole.RegisterCommand("worldbaneall", WorldBaneAll);
        DebugConsole.RegisterCommand("powerup", PowerUpSet);
        
        // Keeps Update from running until OnGamestateChanged reports loading or playing.
        enabled = false;
        PersistentSingleton<GameStateManager>.instance.onStateChanged += OnGamestateChanged;
    }

    void OnGamestateChanged(GameStateType type)
    {
        // Any other state disables the component, which stops Update from driving inactive
        // entities.
        enabled = type == GameStateType.LoadingGame || type == GameStateType.PlayingGame;
    }

    static object SnareAll(string[] args) {
        // One boost object is built and passed to the controller of every registered entity that
        // reports IsMover; other entities are skipped.
        EntityBoost boost = new EntityBoost(1, false, BoostType.Snare, 10, PlayerManager.instance.LocalHero);
        foreach (Entity entity in Singleton<EntityManager>.instance.allEntities.Values) {
            if(entity.IsMover)
                entity.Controller.HandleEntityBoost(boost);
        }
        return "Snared";
    }

    static object StunAll(string[] args) {
        EntityBoost boost = new EntityBoost(1, false, BoostType.Stunned, 10, PlayerManager.instance.LocalHero);
        foreach (Entity entity in Singleton<EntityManager>.instance.allEntities.Values) {
            if(entity.IsMover)
                entity.Controller.HandleEntityBoost(boost);
        }
        return "Stunned";
    }

    static object WorldBaneAll(string[] args) {
        // Follows the same pattern as the other all-entity commands, but passes 5 instead of 10 as
        // the fourth boost argument.
        EntityBoost boost = new EntityBoost(1, false, BoostType.WorldBane, 5, PlayerManager.instance.LocalHero);
        foreach (Entity entity in Singleton<EntityManager>.instance.allEntities.Values) {
            if(entity.IsMover)
                entity.Controller.HandleEntityBoost(boost);
        }
        return "Banned";
    }
    static object KnonckupAll(string[] args) {
        // Lifts movers through FlyOverGround instead of applying a boost.
        foreach (Entity entity in Singleton<EntityManager>.instance.allEntities.Values) {
            if(entity.IsMover)
                entity.Controller.FlyOverGround(1f, 5);
        }
        return "Knockup";
    }

    static object SilenceAll(string[] args) {
        EntityBoost boost = new EntityBoost(1, false, BoostType.Silenced, 10, PlayerManager.instance.LocalHero);
        foreach (Entity entity in Singleton<EntityManager>.instance.allEntities.Values) {
            if(entity.IsMover)
                entity.Controller.HandleEntityBoost(boost);
        }
        return "Silenced";
    }
    static object PowerUpSet(string[] args) {
        return "Set powerup";
    }

    static object DebugMaterials(string[] args)
    { // args are required by 'delegate'
        List<string> possibleTextureNames = new List<string>{ 
            "_Tex", "_MainTex", "_BumpTex", "_Mask", "_MaskTex", "_BRDFTex"
        };

        // Lays out material preview boxes beside every registered hero, then runs StunAll with the
        // same arguments.
        foreach (Entity entity in Singleton<EntityManager>.instance.allEntities.Values) {
            if(entity.EntityType == EType.Hero)
                Singleton<EntityManager>.instance.DebugMaterials(possibleTextureNames, entity);
        }
        StunAll(args);
        return "Finished";
    }

    /// <summary>
    /// Builds one column of boxes per material, stepping along x. The box at z 0 shows the material
    /// itself, and each listed texture property the material has adds a box further along z that
    /// shows that texture. The spacing is the entity radius, but never less than 1.5. For radius 1
    /// and a material with _MainTex and _BumpTex, boxes land at z 0, 1.5 and 3, and the next
    /// material starts at x 1.5.
    /// </summary>
    void DebugMaterials(List<string> possibleTextureNames, Entity e) {
        // Needs an asset named DebugMaterialBox under a Resources folder.
        GameObject debugBox = (GameObject)Resources.Load("DebugMaterialBox");
        float x = 0;
        float delta = Mathf.Max(e.Radius, 1.5f);
        foreach (Material m in e.MainRenderer.materials) {
            float z = 0;
            GameObject centre = (GameObject)Instantiate(debugBox, e.Position + new Vector3(x, 0, z), Quaternion.identity);
            centre.renderer.material = m;

            foreach (string textureName in possibleTextureNames)
            if(m.HasProperty(textureName)) {
                z += delta;
                GameObject child = (GameObject)Instantiate(debugBox, e.Position + new Vector3(x, 0, z), Quaternion.identity);
                child.renderer.material.mainTexture = m.GetTexture(textureName);
            }

            x += delta;
        }
    }

    static object GetHeroValueCMD(string[] args) {
        // Evaluates the second console argument with the skill interpreter against the local hero.
        // With fewer than two arguments, args[1] throws an index exception.
        return SkillManager.Interpreter.Calculate(args[1], new AbilityCalculator.InterpretationData(PlayerManager.instance.LocalHero, null));
    }

    static object GetHeroBoostsCMD(string[] args) {
        string s = string.Empty;
        var boosts = PlayerManager.instance.LocalHero.AllCollectedBoosts;
        // Builds a newline-separated list of boost names, or returns an empty string when the hero
        // has none.
        foreach (EntityBoost b in boosts) s += b.Name + "\n";
        return s;
    }

    static object MorphHeroCMD(string[] args) {
        PlayerManager.instance.LocalHero.Morph(Singleton<EntityManager>.instance.teleportPrefab, 5);
        return "Morphed";
    }

    protected override void OnDestroy() {
        skins = null;
        // Unity's bool conversion is false for a destroyed or missing manager, so unsubscribing is
        // skipped when the game state manager is already gone.
        if (PersistentSingleton<GameStateManager>.instance) PersistentSingleton<GameStateManager>.instance.onStateChanged -= OnGamestateChanged;
        base.OnDestroy();
    }

    /// <summary>
    /// Runs only while the component is enabled. Each frame, entities that have finished
    /// initialising but are not active get UpdateInactive from their controller.
    /// </summary>
    void Update() {
        foreach (DictionaryEntry entity in allEntities) {
            Entity e = (Entity)entity.Value;
            if (e.Inited && !e.Active) {
                e.Controller.UpdateInactive();
            }
        }
    }

    /// <summary>
    /// Gives the entity an id if it has none, then files it into every index, creating missing team
    /// and type buckets as it goes. It returns the id.
    /// </summary>
    public int AddEntityToList(Entity entity) {
        // An id of 0 means unassigned. The first GenerateID argument is the local hero's id, or 10
        // before a local hero exists. The second is 10 plus the counter, so the first two calls
        // without a hero use GenerateID(10, 11) and GenerateID(10, 12).
        if (entity.Id == 0) {
            if (PlayerManager.instance.LocalHero == null) {
                entity.Id = SyncTools.GenerateID(10, 10 + entitiesCounter++);
            }
            else {
                entity.Id = SyncTools.GenerateID(PlayerManager.instance.LocalHero.Id, 10 + entitiesCounter++);
            }
        }
        if (!allEntities.ContainsKey(entity.Id)) {
            allEntities.Add(entity.Id, entity);
        }
        else {
            // The earlier entity keeps its place in allEntities, but the new one is still added to
            // the team and type lists below.
            Debug.LogWarning("[Entity] Duplicate Entity ID: " + entity.Id);
        }
        if (!entitiesOfTeam.ContainsKey(entity.EntityTeam))
            entitiesOfTeam[entity.EntityTeam] = new List<Entity>();
        if (!entitiesOfType.ContainsKey(entity.EntityTeam))
            entitiesOfType[entity.EntityTeam] = new DictionaryEType<List<Entity>>();
        if (!entitiesOfType[entity.EntityTeam].ContainsKey(entity.EntityType))
            entitiesOfType[entity.EntityTeam][entity.EntityType] = new List<Entity>();

        // Makes sure the entity's own team has an enemy bucket for this type, even though nothing
        // is filed there at this step.
        if (!enemiesOfType.ContainsKey(entity.EntityTeam))
            enemiesOfType[entity.EntityTeam] = new DictionaryEType<List<Entity>>();
        if (!enemiesOfType[entity.EntityTeam].ContainsKey(entity.EntityType))
            enemiesOfType[entity.EntityTeam][entity.EntityType] = new List<Entity>();

        entitiesOfTeam[entity.EntityTeam].Add(entity);
        entitiesOfType[entity.EntityTeam][entity.EntityType].Add(entity);

        // Every entity also goes into the Team.Any bucket for its type.
        if (!entitiesOfType.ContainsKey(Team.Any))
            entitiesOfType[Team.Any] = new DictionaryEType<List<Entity>>();
        if (!entitiesOfType[Team.Any].ContainsKey(entity.EntityType))
            entitiesOfType[Team.Any][entity.EntityType] = new List<Entity>();

        entitiesOfType[Team.Any][entity.EntityType].Add(entity);

        // Files the entity under each team value t for which it reports IsEnemyTeam(t), so enemy
        // lookups from team t find it.
        foreach (Team t in Enum.GetValues(typeof(Team))) {
            if (entity.IsEnemyTeam(t)) {
                if (!enemiesOfType.ContainsKey(t))
                    enemiesOfType[t] = new DictionaryEType<List<Entity>>();
                if (!enemiesOfType[t].ContainsKey(entity.EntityType))
                    enemiesOfType[t][entity.EntityType] = new List<Entity>();

                enemiesOfType[t][entity.EntityType].Add(entity);
            }
        }

        return entity.Id;
    }

    /// <summary>
    /// Returns -1 without touching the other indexes when the id is not registered. Otherwise it
    /// removes the entity from each list that AddEntityToList put it in and returns its id. It
    /// relies on the buckets that AddEntityToList created.
    /// </summary>
    public int RemoveEntityFromList(Entity entity) {
        if (allEntities.ContainsKey(entity.Id)) {
            allEntities.Remove(entity.Id);
        }
        else {
            return -1;
        }

        // Uses the entity's current team and type. If either changed after the entity was added,
        // these removals look in different lists from the ones it was filed in.
        entitiesOfTeam[entity.EntityTeam].Remove(entity);

        entitiesOfType[entity.EntityTeam][entity.EntityType].Remove(entity);
        entitiesOfType[Team.Any][entity.EntityType].Remove(entity);

        foreach (Team t in Enum.GetValues(typeof(Team))) {
            if (entity.IsEnemyTeam(t)) {
                enemiesOfType[t][entity.EntityType].Remove(entity);
            }
        }

        return entity.Id;
    }

    /// <summary>
    /// Builds an entity from network data whose type byte is stored under key 37. Spawns and
    /// minions come from their managers and have their queues filled from the same data. Heroes and
    /// the listed fixed structures are not created here, and every other type goes to the
    /// initializer. Only the spawn and minion paths return an entity; every other path returns
    /// null.
    /// </summary>
    public IEntityControllable SpawnEntity(Hashtable data) {
        EntitySlaveController e = null;
        EType eType = (EType)(byte)data[(byte)37];
        switch (eType) {
            case EType.Spawn:
                e = (EntitySlaveController)SpawnManager.instance.CreateRemoteSpawn(data).Controller;
                e.UpdateQueues(data, false);
                break;
            case EType.Minion:
                e = MinionManager.instance.SpawnNetworkMinion(data).Controller as EntitySlaveController;
                e.UpdateQueues(data, false);
                break;
            case EType.Hero:
                Debug.Log("Heroes should not be spawn in middle of game.");
                break;
            case EType.Tower:
            case EType.HealingTower:
            case EType.ConquestPoint:
            case EType.Siege:
            case EType.Base:
            case EType.Chest:
            case EType.Vendor:
            case EType.Commander:
                break;
            default:
                initializer.CreateNetworkEntity(eType, data);
                break;
        }
        return e == null ? null : e.Entity;
    }

    /// <summary>
    /// Reads allEntities by id; the as-cast yields null for any value that is not an Entity.
    /// </summary>
    public Entity GetEntity(int entityId) {
        return allEntities[entityId] as Entity;
    }

    /// <summary>
    /// Looks in the lists of entities hostile to the caller's team. It returns the first Base if
    /// one is listed, otherwise the first Commander, otherwise null.
    /// </summary>
    public Entity GetEnemyBaseOrCommander(IEntityControllable selfEntity){
        if(enemiesOfType.ContainsKey(selfEntity.EntityTeam) && enemiesOfType[selfEntity.EntityTeam].ContainsKey(EType.Base) && enemiesOfType[selfEntity.EntityTeam][EType.Base].Count > 0) {
            return enemiesOfType[selfEntity.EntityTeam][EType.Base][0] as Assets._Controllable.Base.Base;
        } else if(enemiesOfType.ContainsKey(selfEntity.EntityTeam) && enemiesOfType[selfEntity.EntityTeam].ContainsKey(EType.Commander))
            return enemiesOfType[selfEntity.EntityTeam][EType.Commander][0] as Commander;
        else return null;
    }
    
    /// <summary>
    /// Makes the same choice within the caller's own team: the first Base if any, else the first
    /// Commander, else null.
    /// </summary>
    public Entity GetBaseOrCommander(IEntityControllable selfEntity){
        Team team = selfEntity.EntityTeam;
        if(entitiesOfType.ContainsKey(team) && entitiesOfType[team].ContainsKey(EType.Base) && entitiesOfType[team][EType.Base].Count > 0) 
            return entitiesOfType[team][EType.Base][0] as Assets._Controllable.Base.Base;
        else if(entitiesOfType.ContainsKey(team) && entitiesOfType[team].ContainsKey(EType.Commander))
            return entitiesOfType[team][EType.Commander][0] as Commander;
        else return null;
    }

    /// <summary>
    /// Returns null unless the entity is registered and Inited, so callers never receive the
    /// controller of an entity that has not finished initialising.
    /// </summary>
    public IEntityController GetController(int entityId) {
        IEntityControllable entity = GetEntity(entityId);
        return entity != null && entity.Inited ? entity.Controller : null;
    }

    public IEnumerable<Entity> GetAllEntities() {
        // Returns a lazy view over the table, cast to Entity as it is enumerated.
        return allEntities.Values.Cast<Entity>();
    }
    /// <summary>
    /// Returns the stored enemy list itself, so later adds and removes show through it. When the
    /// bucket is absent, a new empty Collection that is not tied to any index is returned instead.
    /// </summary>
    public ICollection<Entity> GetEnemyEntitiesOfType(IEntityControllable selfEntity, EType type) {
        if (enemiesOfType.ContainsKey(selfEntity.EntityTeam) && enemiesOfType[selfEntity.EntityTeam].ContainsKey(type)) {
            return (ICollection<Entity>)enemiesOfType[selfEntity.EntityTeam][type];
        } else {
            return new Collection<Entity>();
        }
    }
    public ICollection<Entity> GetEnemyEntitiesOfType(Team team, EType type) {
        if (enemiesOfType.ContainsKey(team) && enemiesOfType[team].ContainsKey(type)) {
            return (ICollection<Entity>)enemiesOfType[team][type];
        } else {
            return new Collection<Entity>();
        }
    }

    /// <summary>
    /// Uses the same lookup pattern: the live list for the team and type, or a new empty
    /// collection.
    /// </summary>
    public ICollection<Entity> GetEntitiesOfType(Team team, EType type) {
        if (entitiesOfType.ContainsKey(team) && entitiesOfType[team].ContainsKey(type)) {
            return (ICollection<Entity>)entitiesOfType[team][type];
        } else {
            return new Collection<Entity>();
        }
    }

    /// <summary>
    /// Reads the Team.Any bucket, so the result covers this type across all teams.
    /// </summary>
    public ICollection<Entity> GetEntitiesOfType(EType type) {
        if (entitiesOfType.ContainsKey(Team.Any) && entitiesOfType[Team.Any].ContainsKey(type)) {
            return (ICollection<Entity>)entitiesOfType[Team.Any][type];
        } else {
            return new Collection<Entity>();
        }
    }
    public ICollection<Entity> GetEntitiesOfTeam(Team team) {
        if (entitiesOfTeam.ContainsKey(team)) {
            return (ICollection<Entity>)entitiesOfTeam[team];
        } else {
            return new Collection<Entity>();
        }
    }
    /// <summary>
    /// Chains the lists of every team the caller counts as hostile, lazily through Concat, so the
    /// result reflects the lists at the moment it is enumerated. With one hostile team, that team's
    /// list itself is returned; with none, an empty sequence is returned.
    /// </summary>
    public IEnumerable<Entity> GetEnemyEntities(IEntityControllable selfEntity) {
        IEnumerable<Entity> enemies = null;
        foreach (Team t in Enum.GetValues(typeof(Team))) {
            if (selfEntity.IsEnemyTeam(t)) {
                if (entitiesOfTeam.ContainsKey(t)) {
                    if (enemies == null)
                        enemies = entitiesOfTeam[t];
                    else
                        enemies = enemies.Concat(entitiesOfTeam[t]);
                }
            }
        }
        return enemies ?? Enumerable.Empty<Entity>();
    }

    internal void NotifyEntitiesAboutDeath(IEntityControllable entity, IAttackerControllable attacker, IEnumerable<HitInfo> assisters) {
        // With no subscribers, a warning is logged and nothing runs.
        if (NotifyAboutDeathCallback == null) {
            Debug.LogWarning("Empty event NotifyAboutDeathCallback!");
            return;
        }
        // The entities' controllers credit the kill before the quests and the HUD read the score;
        // a controller enabled again on a respawn is subscribed behind them.
        foreach (DeathEvent handler in NotifyAboutDeathCallback.GetInvocationList().OrderBy(h => h.Target is IEntityController ? 0 : 1))
            handler(entity, attacker, assisters);
    }

    internal void NotifyEntitiesAboutHit(IEntityControllable entity, IAttackerControllable attacker, float damage) {
        if (NotifyAboutHitCallback != null)
            NotifyAboutHitCallback(entity, attacker, damage);
    }

    internal void NotifyEntitiesAboutHeal(IEntityControllable entity, IAttackerControllable supporter, float heal) {
        if (NotifyAboutHealCallback != null)
            NotifyAboutHealCallback(entity, supporter, heal);
    }

    internal void FireScoreChange(IHeroControllable hero) {
        if (ScoreChangeCallback != null)
            ScoreChangeCallback(hero);
    }

    /// <summary>
    /// Marks every registered entity inactive.
    /// </summary>
    public void ImmobilizeAll() {
        foreach (var e in Singleton<EntityManager>.instance.GetAllEntities()) {
            e.isActive = false;
        }
    }

    /// <summary>
    /// Every living entity outside the Jungle team gets the win or fail taunt state, depending on
    /// whether its team is the winner, and is set inactive. Null and dead entities are left
    /// unchanged.
    /// </summary>
    public void FinishTaunt(Team winner) {
        foreach (var e in Singleton<EntityManager>.instance.GetAllEntities()) {
            if (e == null || e.EntityTeam == Team.Jungle || e.State == EntityState.Dead)
                continue;
            e.State = e.EntityTeam == winner ? EntityState.TauntWin : EntityState.TauntFail;
            e.isActive = false;
        }
    }

    /// <summary>
    /// Pops the entity after timeLeft seconds, using a coroutine run on this manager.
    /// </summary>
    public void LateDestroy(float timeLeft, Entity e) {
        StartCoroutine(LateDestroyCoroutine(timeLeft, e));
    }

    private IEnumerator LateDestroyCoroutine(float timeLeft, Entity e) {
        yield return new WaitForSeconds(timeLeft);
        // Unity's equality check treats a destroyed object as null, so an entity destroyed during
        // the wait is not popped.
        if (e != null && e.gameObject != null)
            e.Pop();
    }
}
