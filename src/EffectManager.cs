/*
 * Central store and factory for visual effects. Prefabs are registered by object name into lookup
 * tables. Most creation calls first try a reusable pool, keyed by prefab name, and instantiate
 * only when no matching pooled object exists. Released effects are deactivated, reparented under
 * the manager and queued for reuse. The manager also feeds per-frame global shader values, reacts
 * to entity deaths with blood or kill effects, and swaps camera postprocess components when a game
 * starts, when the local hero dies and respawns, and when the game ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Manager;
using Assets.game;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Accessed mainly through static methods that go through the singleton instance, so those methods
/// need the manager to exist before they are called.
/// </summary>
public class EffectManager : Singleton<EffectManager>
{
    //default effects setup
    public SimpleEffect levelUpPrefab;
    /// <summary>
    /// Each boost prefab is spawned by its matching Set method below and initialized with the
    /// BoostType that goes with it.
    /// </summary>
    public BoostVisual stunnedPrefab, silencedPrefab, slowedPrefab,
        blindPrefab, disarmPrefab, confusionPrefab, rootedPrefab,
        bleedingPrefab, incinerationPrefab, armorCrushPrefab, mResistCrushPrefab;

    public GameObject bloodPrefab, goldPrefab;
    //disolve material
    public Texture2D disolveTexture;
    /// <summary>
    /// Template material for the death-time postprocess; a fresh copy is made each time the local
    /// hero dies, so the asset itself is never assigned to the camera component.
    /// </summary>
    public Material afterDeathEffect;
    /// <summary>
    /// Replaced in Awake by runtime copies, so changes made during play stay off the original
    /// assets; index 0 is used as the in-game postprocess material.
    /// </summary>
    public Material[] inGameEffects;
    public Camera distortionCameraPrefab;
    /// <summary>
    /// Width in pixels of the distortion render texture; the height follows from the camera aspect.
    /// </summary>
    public int distortionTextureWidth = 64;

    //all in one pools
    private Dictionary<string, SkillData> skills;
    /// <summary>
    /// Name-keyed prefab tables filled by the Add methods; a later prefab with the same name
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<string, BulletEffect> bullets;
    private Dictionary<string, StackEffect> stacks;
    private Dictionary<string, Transform> morphs;
    private Dictionary<string, Transform> fxEffects;
    //effects pool
    private Dictionary<string, LinkedList<Transform>> fxEffectsPool;

    // pull
    private Dictionary<string, Queue<IPoolableEffect>> reusablePool = new Dictionary<string, Queue<IPoolableEffect>>();

	/// <summary>
	/// Time after which the global random shader value may be refreshed again.
	/// </summary>
	private float nextShaderRandomUpdate;
	public float shaderRandomUpdateInterval = 0.1f;

    //camera
    public CameraPostprocessProgressive CamPostprocessProgressive { get; private set; }
    public CameraPostprocess CamPostprocess { get; private set; }
    public Camera DistortionCamera { get; private set; }

    public static Transform Transform
    {
        // The Unity object bool conversion yields null both before the instance exists and after
        // it has been destroyed.
        get { return instance ? instance.trans : null; }
    }

    [HideInInspector]
    public Transform trans;

    /// <summary>
    /// Only the surviving singleton builds its tables and material copies; any other copy returns
    /// right after the base call.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (this != instance)
            return;
        trans = transform;
        //initialize pool
        bullets = new Dictionary<string, BulletEffect>();
        stacks = new Dictionary<string, StackEffect>();
        morphs = new Dictionary<string, Transform>();
        fxEffects = new Dictionary<string, Transform>();
        if (inGameEffects != null)
        {
            for (int i = 0; i < inGameEffects.Length; i++)
            {
                // new Material(source) makes a copy, so later edits to the copy leave the shared
                // asset unchanged.
                inGameEffects[i] = new Material(inGameEffects[i]);
            }
        }
    }

    private void Start()
    {
        // Subscriptions to other managers happen in Start, after every object's Awake has run, so
        // their instances can be looked up.
        Init();
    }

    private void Init()
    {
        EntityManager.instance.NotifyAboutDeathCallback += CreateAfterDeathEffect;
        GameManager.instance.onGameStartEvent += OnGameStart;
        GameManager.instance.onGameQuit += OnGameQuit;
    }

    #region clear/quit

    /// <summary>
    /// Each unsubscribe is guarded because the other managers may already be destroyed during
    /// teardown; the implicit bool check covers both null and destroyed objects.
    /// </summary>
    protected override void OnDestroy()
    {
        if (EntityManager.instance)
            EntityManager.instance.NotifyAboutDeathCallback -= CreateAfterDeathEffect;
        if (GameManager.instance)
        {
            GameManager.instance.onGameStartEvent -= OnGameStart;
            GameManager.instance.onGameQuit -= OnGameQuit;
        }
        base.OnDestroy();
    }

    #endregion

    /// <summary>
    /// Registration is keyed by the Unity object name, and this same name is what pooled lookups
    /// use.
    /// </summary>
    public void AddBulletEffectToList( BulletEffect bullet )
    {
        bullets[bullet.name] = bullet;
    }

    public void AddStackToList( StackEffect stack )
    {
        stacks[stack.name] = stack;
    }

    public void AddFXToList( Transform fx )
    {
        fxEffects[fx.name] = fx;
    }

    public void AddMorphToList( Transform morph )
    {
        morphs[morph.name] = morph;
    }

    /// <summary>
    /// Name-based entry point; unknown names log a warning and return null rather than throwing.
    /// </summary>
    public static BulletEffect ShotBullet(string name, Transform target, IAttackerControllable attacker, float dmg, Skill skill)
    {
        BulletEffect effect;
        if ( Singleton<EffectManager>.instance.bullets.TryGetValue(name, out effect))
            return ShotBullet(effect, target, attacker, dmg, skill);

        Debug.LogWarning("Unable to shoot unknown bullet: " + name + "\nPlease add it to EffectManager");
        return null;
    }

    public static BulletEffect ShotBullet(string name, Vector3 targetPos, IAttackerControllable attacker, float dmg, Skill skill)
    {
        BulletEffect effect;
        if (Singleton<EffectManager>.instance.bullets.TryGetValue(name, out effect))
            return ShotBullet(effect, targetPos, attacker, dmg, skill);

        Debug.LogWarning("Unable to shoot unknown bullet: " + name + "\nPlease add it to EffectManager");
        return null;
    }

    /// <summary>
    /// Both null checks run before pooling, so a bad call spawns nothing. The bullet is parented
    /// under the manager and starts at the attacker's position. Passing attacker.Id as the owner
    /// means only pooled bullets with no owner or that same owner can be reused here.
    /// </summary>
    public static BulletEffect ShotBullet(BulletEffect bulletPrefab, Transform target, IAttackerControllable attacker, float dmg, Skill skill)
    {
        if (bulletPrefab == null)
        {
            if (skill != null)
                Debug.LogError("No bullet prefab for skill: " + skill.SkillName);
            else
                Debug.LogError("No bullet prefab for unknown skill");
            return null;
        }
        if ( target == null || attacker == null )
        {
            Debug.LogError( "Null target or attacker! in shooting bullet" + bulletPrefab );
            return null;
        }


        BulletEffect bullet = CreateFxEffect(bulletPrefab, Singleton<EffectManager>.instance.trans, attacker.Position, Quaternion.identity, attacker.Id);
        //to release effects in right pull
        bullet.originalPrefab = bulletPrefab;
        bullet.Initialize(target, attacker, dmg, skill);
        return bullet;
    }

    /// <summary>
    /// Unlike the Transform-target overload, this one goes straight to creation without null checks
    /// on the prefab or the attacker.
    /// </summary>
    public static BulletEffect ShotBullet(BulletEffect bulletPrefab, Vector3 targetPos, IAttackerControllable attacker, float dmg, Skill skill)
    {
        BulletEffect bullet = CreateFxEffect(bulletPrefab, Singleton<EffectManager>.instance.trans, attacker.Position, Quaternion.identity, attacker.Id);
        //to release effects in right pull
        bullet.originalPrefab = bulletPrefab;
        bullet.Initialize(targetPos, attacker, dmg, skill);
        return bullet;
    }

    public static BulletEffect GetBulletPrefabByName(string name)
    {
        // Uses the indexer, so an unknown name throws KeyNotFoundException instead of returning
        // null.
        return Singleton<EffectManager>.instance.bullets[name];
    }

    public static Transform GetEffectPrefabByName(string name)
    {
        Transform effect = null;
        // The fx table is searched first and the morph table only on a miss, so an fx prefab wins
        // when both tables hold the same name.
        if (!Singleton<EffectManager>.instance.fxEffects.TryGetValue(name, out effect))
            if (!Singleton<EffectManager>.instance.morphs.TryGetValue(name, out effect))
                return null;
        return effect;
    }

    public static void LevelUp(Transform target)
    {
        // The effect is parented to the target itself so it follows the entity; owner -1 restricts
        // reuse to ownerless pooled copies.
        SimpleEffect levelUpEffect = CreateFxEffect(instance.levelUpPrefab, target, target.position, Quaternion.identity, -1);
        levelUpEffect.Initialize(target);
    }

    public static BoostVisual SetBleeding(Entity target)
    {
        // Spawned under the manager, not under the entity, at the target's position and rotation;
        // any following of the target is left to BoostVisual.Initialize, which receives a null
        // anchor here.
        BoostVisual boost = CreateFxEffect(Singleton<EffectManager>.instance.bleedingPrefab,
                                           Singleton<EffectManager>.instance.trans,
                                           target.Position,
                                           target.Trans.rotation);

        boost.Initialize(BoostType.Bleeding, target, null);
        return boost;
    }

    public static BoostVisual SetIncineration(Entity target)
    {
        BoostVisual boost = CreateFxEffect(Singleton<EffectManager>.instance.incinerationPrefab,
                                           Singleton<EffectManager>.instance.trans,
                                           target.Position,
                                           target.Trans.rotation);

        boost.Initialize(BoostType.Incineration, target, null);
        return boost;
    }

    public static BoostVisual SetArmorCrush(Entity target)
    {
        BoostVisual boost = CreateFxEffect(Singleton<EffectManager>.instance.armorCrushPrefab,
                                           Singleton<EffectManager>.instance.trans,
                                           target.Position,
                                           target.Trans.rotation);

        boost.Initialize(BoostType.Armor, target, null);
        return boost;
    }

    public static BoostVisual SetMResistCrush(Entity target)
    {
        BoostVisual boost = CreateFxEffect(Singleton<EffectManager>.instance.mResistCrushPrefab,
                                           Singleton<EffectManager>.instance.trans,
                                           target.Position,
                                           target.Trans.rotation);

        boost.Initialize(BoostType.MagicResist, target, null);
        return boost;
    }

    public static BoostVisual SetBlind(Entity target)
    {
        BoostVisual boost = CreateFxEffect(Singleton<EffectManager>.instance.blindPrefab,
                                           Singleton<EffectManager>.instance.trans,
                                           target.Position,
                                           target.Trans.rotation);

        boost.Initialize(BoostType.Blind, target, null);
        return boost;
    }

    public static BoostVisual SetSilence(Entity target)
    {
        BoostVisual boost = CreateFxEffect(Singleton<EffectManager>.instance.silencedPrefab,
                                           Singleton<EffectManager>.instance.trans,
                                           target.Position,
                                           target.Trans.rotation);

        boost.Initialize(BoostType.Silenced, target, null);
        return boost;
    }

    /// <summary>
    /// The stun visual is anchored at the renderer's head offset when one exists, otherwise at the
    /// entity root. That anchor is passed to Initialize as well as used for the spawn position.
    /// </summary>
    public static BoostVisual SetStun(Entity target)
    {
        Transform boostParent = (target.MainRendererComponent != null && target.MainRendererComponent.headOffsetTransform != null) ?
                                target.MainRendererComponent.headOffsetTransform : target.Trans;
        BoostVisual boost = CreateFxEffect(Singleton<EffectManager>.instance.stunnedPrefab,
                                           Singleton<EffectManager>.instance.trans,
                                           boostParent.position,
                                           target.Trans.rotation);
        boost.Initialize(BoostType.Stunned, target, boostParent);
        return boost;
    }

    /// <summary>
    /// Registered in Init as the death callback. Only the five listed entity types produce
    /// anything; other types are ignored.
    /// </summary>
    public void CreateAfterDeathEffect(IEntityControllable target, IAttackerControllable attacker, IEnumerable<HitInfo> assisters)
    {
        if (target.EntityType == EType.Hero ||
            target.EntityType == EType.Minion ||
            target.EntityType == EType.Worker ||
            target.EntityType == EType.Monster ||
            target.EntityType == EType.Spawn)
        {
            // Entities without a custom kill effect get blood, except movers that are falling. For
            // example, a falling minion leaves no blood, while a tower-like non-mover never
            // reaches this branch.
            if (target.LocalEntity.afterKillEffect == null)
            {
                if ( !target.IsMover || !((IMoverControllable)target).IsFalling )
                    CreateFxEffect<Transform>(bloodPrefab.transform, trans, target.Position, bloodPrefab.transform.rotation, -1);
            }
            else
            {
                // A custom kill effect appears only for a mover that is not falling; non-movers
                // with a custom effect get nothing.
                if (target.IsMover && !((IMoverControllable)target).IsFalling)
                {
                    // check if it was pooled from monter
                    if (null == GetFromPull(target.LocalEntity.afterKillEffect.name, target.Position, target.Trans.rotation, -1))
                        Instantiate(target.LocalEntity.afterKillEffect, target.Position, target.Trans.rotation);
                }
            }
        }
    }

    /// <summary>
    /// The gold prefab is spawned at the target with no rotation and parented under the manager.
    /// </summary>
    public void CreateGoldSquirt(IEntityControllable target)
    {
        CreateFxEffect<Transform>(goldPrefab.transform, trans, target.Position, Quaternion.identity, -1);
    }

    /// <summary>
    /// With targetPositionSpawn false, the parameterless CreateFxEffect is used, so a pooled stack
    /// keeps whatever position it had when released and a new one appears at the prefab's own
    /// placement.
    /// </summary>
    public static StackEffect CreateStack(StackEffect prefab, string effectName, IEntityControllable target, bool targetPositionSpawn = true)
    {
        StackEffect stack = targetPositionSpawn ?
            CreateFxEffect(prefab, null, target.Position, Quaternion.identity) :
            CreateFxEffect(prefab);

        stack.SetTarget(target, effectName);
        return stack;
    }

    public static StackEffect CreateStack(string effectName, IEntityControllable target)
    {
        StackEffect stack;
		if (Singleton<EffectManager>.instance.stacks.TryGetValue(effectName, out stack))
            return (StackEffect)CreateStack(stack, effectName, target, false);
        Debug.LogWarning("Unable to create stack: " + effectName + "\nPlease add it to EffectManager");
        return null;
    }

    /// <summary>
    /// Lookup only, with no instantiation; a miss logs a warning and returns null.
    /// </summary>
    public static Transform GetMorphPrefab(string name)
    {
        Transform morph;
        if (Singleton<EffectManager>.instance.morphs.TryGetValue(name, out morph))
            return morph;
        Debug.LogWarning("Unable to find morph: " + name + "\nPlease add it to EffectManager");
        return null;
    }

    #region create/realease effects

    // Create Object
    public static T CreateFxEffect<T>(T prefab, Transform parent, Vector3 position, Quaternion rotation, int ownerid = -1)
        where T : Component
    {
        // The pool is checked by prefab name first. On a miss a new instance is created and
        // parented; on a hit the pooled object has already been moved, rotated and activated by
        // GetFromPull and only needs its parent set.
        if (prefab == null) return null;
        Transform effect = GetFromPull(prefab.name, position, rotation, ownerid);

        if (effect == null)
        {
            T tobj = (T) Instantiate (prefab, position, rotation);
            // Setting transform.parent keeps world position, so the object stays where it was
            // instantiated.
            tobj.transform.parent = parent;
            return tobj;
        }

        effect.parent = parent;

        // A pooled object that lacks a T component yields null here.
        return effect.GetComponent<T>();
    }

    public static T CreateFxEffect<T>(T prefab, Transform parent, Vector3 position) where T : Component
    {
        return CreateFxEffect(prefab, parent, position, Quaternion.identity);
    }

    public static T CreateFxEffect<T>(T prefab) where T : MonoBehaviour
    {
        if (prefab == null)
        {
            Debug.LogError("Null prefab for fxEffect(2)!");
            return null;
        }

        // Pooled objects are activated but not repositioned, and owner -1 restricts the search to
        // ownerless entries.
        Transform effect = GetFromPull(prefab.name, true, -1);
        if (effect == null)
        {
            return (T) Instantiate (prefab);
        }
        return effect.GetComponent<T>();
    }

    /// <summary>
    /// Non-generic version of the pooled create, with the same steps but returning the Transform.
    /// </summary>
    public static Transform CreateFxEffect(Transform prefab, Transform parent, Vector3 position, Quaternion rotation, int ownerId)
    {
        if (prefab == null)
        {
            Debug.LogError("Null prefab for fxEffect(3)! with parent target" + parent);
            return null;
        }

        var effect = GetFromPull(prefab.name, position, rotation, ownerId );
        if (effect == null)
        {
            effect = (Transform)Instantiate(prefab, position, rotation);
        }
        effect.parent = parent;
        return effect;
    }

    /// <summary>
    /// Always instantiates from the registered fx table and never consults the reusable pool.
    /// </summary>
    public static Transform CreateFxEffect(string name, Transform parent, Vector3 position, Quaternion rotation)
    {
        Transform effect;
        if (Singleton<EffectManager>.instance.fxEffects.TryGetValue(name, out effect))
        {
            Transform fxEffect = (Transform)Instantiate(effect, position, rotation);
            fxEffect.parent = parent;
            return fxEffect;
        }
        Debug.LogWarning("Unable to find fx effect: " + name + "\nPlease add it to EffectManager");
        return null;
    }

    /// <summary>
    /// No null check on the prefab, since prefab.name is read before anything else.
    /// </summary>
    public static Transform CreateFxEffect(Transform prefab)
    {
        Transform obj = GetFromPull(prefab.name);
        if ( obj == null)
            obj = (Transform)Instantiate( prefab );
        return obj;
    }

    public static Transform CreateFxEffect(string name)
    {
        Transform effect;
        if (Singleton<EffectManager>.instance.fxEffects.TryGetValue(name, out effect))
        {
            Transform fxEffect = (Transform)Instantiate(effect);
            return fxEffect;
        }
        Debug.LogWarning("Unable to find fx effect: " + name + "\nPlease add it to EffectManager");
        return null;
    }

    //Removing Effects :

    public static void ReleaseOrDestroyGameObject(Component effect)
    {
        if (effect == null) return;
        IPoolableEffect def = effect.GetComponent<IPoolableEffect>();
        if (def)
            def.Release();
        else
            Destroy(effect.gameObject);
    }

    /// <summary>
    /// Pool keys are derived from the instance name by stripping the suffix Unity appends to
    /// clones; for example "Fireball(Clone)" becomes "Fireball", which is the prefab name that
    /// later creation calls look up. Without a manager the effect is destroyed and false is
    /// returned.
    /// </summary>
    public static bool Release(IPoolableEffect effect)
    {
        if ( Singleton<EffectManager>.instance == null)
        {
            Destroy( effect.gameObject );
            return false;
        }

        string k = effect.name.Replace( "(Clone)", string.Empty );
        Queue<IPoolableEffect> list;
        if ( Singleton<EffectManager>.instance.reusablePool.TryGetValue( k , out list ) )
        {
            PoolEffect( effect, list );
        }
        else
        {

            // The first release under a given name creates that name's queue.
            list = new Queue<IPoolableEffect>();
            PoolEffect( effect, list );

            Singleton<EffectManager>.instance.reusablePool[ k ] = list;
        }
        return true;
    }

    /// <summary>
    /// The effect is hidden and moved under the manager at once, but is queued for reuse only after
    /// the delay, so it cannot be handed out by GetFromPull during the wait.
    /// </summary>
    public static void ReleaseAfterTime(IPoolableEffect effect, float time)
	{
		if ( effect != null)
		{
			effect.GameObject.SetActive( false );
			effect.transform.parent = instance.trans;
			instance.StartCoroutine(ReleaseAfterTimeCorutine(effect, time));
		}
	}

	private static IEnumerator ReleaseAfterTimeCorutine(IPoolableEffect effect, float time)
	{
		yield return new WaitForSeconds(time);
		Release(effect);
	}

    /// <summary>
    /// Deactivation and reparenting under the manager happen before queuing, so every queued object
    /// is inactive and detached from its old parent.
    /// </summary>
    static void PoolEffect(IPoolableEffect effect, Queue<IPoolableEffect> list)
    {
        effect.gameObject.SetActive( false );
        effect.transform.parent = instance.trans;
        list.Enqueue( effect );
    }

    /// <summary>
    /// Wrapper that places a pooled object before turning it on. It asks the inner lookup not to
    /// activate, so the object never appears for a frame at its old position.
    /// </summary>
    public static Transform GetFromPull(string name, Vector3 position, Quaternion rotation, int ownerid = -1)
    {
        Transform effect = GetFromPull( name, false, ownerid );
        if ( effect != null )
        {
            effect.position = position;
            effect.rotation = rotation;
            effect.gameObject.SetActive( true );
        }
        return effect;
    }

    /// <summary>
    /// Returns an inactive or freshly initialized pooled Transform, or null when no pool exists for
    /// the name or no entry matches the owner.
    /// </summary>
    public static Transform GetFromPull( string name, bool activate = true,  int ownerid = -1 )
    {
        Queue<IPoolableEffect> list;
        if ( instance != null && instance.reusablePool.TryGetValue( name, out list ) )
        {
            IPoolableEffect effect = null;
            // Each entry is examined at most once: a non-matching entry is moved to the back,
            // which leaves the count unchanged. For example, with queue [A owner 3, B owner -1]
            // and ownerid 5, A is requeued, B is taken, and the queue ends as [A]. Entries with a
            // negative owner match any caller.
            for ( int i = 0; i < list.Count; i++ )
            {
                effect = list.Dequeue();
                if ( effect.ownerId < 0 || effect.ownerId == ownerid)
                    break;
                list.Enqueue( effect );
                effect = null;
            }
            if ( effect != null  )
            {
                // If Initialize or activation throws, the entry has already been dequeued and is
                // not put back; returning null makes the caller instantiate a new object instead.
                try
                {
                    effect.Initialize();
                    if (activate)
                        effect.GameObject.SetActive( true );
                }
                catch (Exception e)
                {
                    Debug.LogError("error getting "+name+e.Message+e.StackTrace);
                    return null;
                }
                return effect.Transform;
            }
        }
        return null;
    }

    private static void DisableRenderers(Transform trans)
    {
        Renderer[] renderers = trans.GetComponentsInChildren<Renderer>();
        foreach (var r in renderers)
        {
            Destroy(r);
        }
    }

    private void DisableParticleSystem(Transform trans)
    {
        Renderer[] renderers = trans.GetComponentsInChildren<Renderer>();
        foreach (var r in renderers)
        {
            Destroy(r);
        }
    }
    #endregion

    void Update()
    {
        // Mathf.Repeat wraps time into the range 0 to 100, so 250.5 seconds becomes 50.5 and keeps
        // shader time values small.
        Shader.SetGlobalFloat("_ClampedTime", Mathf.Repeat(Time.time, 100));
		// The random value changes at most once per interval; because the check runs once per
		// frame, the real period rounds up to the next frame.
		if (nextShaderRandomUpdate < Time.time)
		{
			Shader.SetGlobalFloat("_RandomVal", UnityEngine.Random.value);
			nextShaderRandomUpdate = Time.time + shaderRandomUpdateInterval;
		}
    }

    /// <summary>
    /// Hooks the local hero's death and respawn events. On medium quality or higher, it replaces
    /// any plain postprocess on the camera with the in-game setup. Any leftover progressive
    /// postprocess on the camera controller is removed at every quality level.
    /// </summary>
    void OnGameStart()
    {
        if (PlayerManager.instance.LocalHero != null)
        {
            PlayerManager.instance.LocalHero.LocalEntity.onDeath += OnLocalPlayerDeath;
            PlayerManager.instance.LocalHero.LocalEntity.onRespawn += OnLocalPlayerSpawn;
        }
        if (QualityManager.instance.GameQuality >= Quality.Med)
        {
            var cameraPP = CameraController.instance.GetComponent<CameraPostprocess>();
            if (cameraPP != null) Destroy(cameraPP);
            SetupInGamePostprocess();
        }
        var join = CameraController.instance.GetComponent<CameraPostprocessProgressive>();
        if (join != null) Destroy(join);
    }

    /// <summary>
    /// Postprocess and distortion camera are torn down only while a local hero exists.
    /// </summary>
    void OnGameQuit()
    {
        if (PlayerManager.instance.LocalHero != null)
        {
            if (CamPostprocess != null) Destroy(CamPostprocess);
            if (DistortionCamera != null ) Destroy( DistortionCamera.gameObject );
        }
    }

    static void OnLocalPlayerDeath(IEntityControllable entity)
    {
        // The death effect needs image-effect and render-texture support plus a configured
        // material, and is skipped for manual respawns.
        if (SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures && instance.afterDeathEffect != null && !entity.IsManualRespawning)
            instance.SetupOnDeathPostprocess(entity);
    }

    static void OnLocalPlayerSpawn(IEntityControllable entity)
    {
        // On respawn the in-game postprocess is rebuilt under the same quality and hardware
        // conditions used at game start.
        if (QualityManager.instance.GameQuality >= Quality.Med && SystemInfo.supportsImageEffects && SystemInfo.supportsRenderTextures)
            instance.SetupInGamePostprocess();
    }

    public void ClearPostprocess()
    {
        if (CamPostprocess != null) Destroy(CamPostprocess);
    }

    void SetupOnDeathPostprocess(IEntityControllable entity)
    {
        StartCoroutine(SetupOnDeathPostprocessCoroutine(entity));
    }

    /// <summary>
    /// Waits until the frame finishes rendering before swapping components. The progressive
    /// effect's lifetime starts as the hero's remaining respawn time; the cast assumes the dead
    /// local entity is a Hero. After the entity leaves the Dead state, the lifetime is set to 0.
    /// </summary>
    IEnumerator SetupOnDeathPostprocessCoroutine(IEntityControllable entity)
    {
        yield return new WaitForEndOfFrame();
        ClearPostprocess();
        CamPostprocessProgressive = Camera.main.gameObject.AddComponent<CameraPostprocessProgressive>();
        CamPostprocessProgressive.mat = new Material(afterDeathEffect);
        CamPostprocessProgressive.lifeTime = ((Hero)entity.LocalEntity).TimeLeftToRespawn;
        yield return new WaitForEndOfFrame();
        while (entity.State == EntityState.Dead)
        {
            yield return null;
        }
        if (CamPostprocessProgressive != null)
        {
            CamPostprocessProgressive.lifeTime = 0;
        }
    }

    /// <summary>
    /// Clears the old postprocess, attaches a new one using the first in-game material, and builds
    /// the distortion camera only the first time. A DistortionController is added only when none
    /// exists yet.
    /// </summary>
    private void SetupInGamePostprocess()
    {
        ClearPostprocess();
        CamPostprocess = CameraController.instance.cam.gameObject.AddComponent<CameraPostprocess>();
        CamPostprocess.mat = inGameEffects[0];

        if ( DistortionCamera == null)
        {
            DistortionCamera = (Camera)Instantiate(distortionCameraPrefab);
            // The prefab's culling mask and layer are saved because CopyFrom overwrites camera
            // settings and the layer with those of the main camera; both are restored right after.
            LayerMask mask= DistortionCamera.cullingMask;
            int layer = DistortionCamera.gameObject.layer;

             DistortionCamera.CopyFrom(CameraController.instance.cam);
             DistortionCamera.cullingMask = mask;
            DistortionCamera.gameObject.layer = layer;

            // The distortion camera is made a child of the camera controller with identity local
            // transform, so it follows the main camera exactly.
            DistortionCamera.transform.parent = CameraController.instance.trans;
            DistortionCamera.transform.localPosition = Vector3.zero;
            DistortionCamera.transform.localScale = Vector3.one;
            DistortionCamera.transform.localRotation = Quaternion.identity;

            // Height follows the camera aspect: with width 64 and aspect 16/9, the height is
            // floor(36.0) = 36. The 16 requests a 16-bit depth buffer.
            var renderTexture = new RenderTexture(distortionTextureWidth, Mathf.FloorToInt(distortionTextureWidth / DistortionCamera.aspect), 16, RenderTextureFormat.ARGB32);
            renderTexture.name = "DistortionRT";
            renderTexture.filterMode = FilterMode.Bilinear;
            renderTexture.generateMips = false;
            renderTexture.isPowerOfTwo = false;
            DistortionCamera.targetTexture = renderTexture;

            // Publishes the distortion texture globally so any shader can sample it under this
            // name.
            Shader.SetGlobalTexture("_DisCameraTex", DistortionCamera.targetTexture);
        }

        if ( DistortionController.instance == null)
        {
            gameObject.AddComponent<DistortionController>();
        }
    }

    /// <summary>
    /// Builds an extra capture camera that copies the given camera (or the main game camera when
    /// none is passed), renders only the layers in mask, rides along as its child, and draws into a
    /// new texture. For example, width 128 at aspect 4/3 gives 128 by 96.
    /// </summary>
    public Camera SetupCaptureCamera(LayerMask mask, int textureWidth, string textureName, Camera basicCam =  null)
    {
        Camera c = (Camera)Instantiate(distortionCameraPrefab);
        c.name = "Cam" + textureName; ;
        if ( basicCam == null )
            basicCam = CameraController.instance.cam;
        c.CopyFrom( basicCam );
        c.cullingMask = mask;

        c.transform.parent = basicCam.transform;
        c.transform.localPosition = Vector3.zero;
        c.transform.localScale = Vector3.one;
        c.transform.localRotation = Quaternion.identity;

        var renderTexture = new RenderTexture(textureWidth, Mathf.FloorToInt(textureWidth / c.aspect), 16, RenderTextureFormat.ARGB32);
        renderTexture.name = textureName;
        renderTexture.filterMode = FilterMode.Bilinear;
        renderTexture.generateMips = false;
        renderTexture.isPowerOfTwo = false;
        c.targetTexture = renderTexture;
        return c;
    }
}
/// <summary>
/// Delays reparenting of its GameObject: after the wait, the object snaps onto the parent with
/// identity local transform and the helper component removes itself.
/// </summary>
public class ChangeParentAfterTime : MonoBehaviour
{
	public void Init(Transform parent, float time, bool destroyIfNoParent = true)
	{
		StartCoroutine(GoToParent(parent, time, destroyIfNoParent));
	}

	IEnumerator GoToParent(Transform parent, float time, bool destroyIfNoParent )
	{
		yield return new WaitForSeconds(time);
		// A parent destroyed during the wait compares equal to null here, so the object is
		// destroyed when destroyIfNoParent is true and left in place otherwise.
		if (parent == null)
		{
			if (destroyIfNoParent)
				Destroy(gameObject);
		}
		else
		{
			transform.parent = parent;
			transform.localPosition = Vector3.zero;
			transform.localScale = Vector3.one;
			transform.localRotation = Quaternion.identity;
			Destroy(this);
		}
	}
}
