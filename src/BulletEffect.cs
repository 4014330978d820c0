/*
 * A pooled projectile effect that flies from an attacker toward a point or an entity, then
 * explodes, applies its hit, and returns to the pool. One of the two Initialize overloads resets
 * the per-use state. It places the bullet on the attacker, aims it, and derives the range limit
 * and arrival estimate. Every frame, Update reads target, targetOffset, flownRange and maxRange to
 * move the bullet until it explodes or is released. Explode spawns the visuals, calls HandleHit or
 * HandleSupport on the entity target, fires onExplode and always ends in Release. Release either
 * returns the bullet to the pool at once, or deactivates it and waits for a detached leftover part
 * to finish, which then calls base.Release.
 */
using System;
using System.Collections;
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class BulletEffect : IPoolableEffect
{
    public enum ExplosionRotation
    {
        None,
        Procedural,
        OnlyYAngle
    }

    public enum FlyStyle
    {
        None,
        Sinus
    }

    public enum SpawnPosition
    {
        Default,
        ShootOffset,
        Feet,
        Torso,
        HeightMap,
        LeftHand
    }

    public enum SpawnRotation
    {
        None,
        LocalParent,
        LookAt,
        LookAtY
    }

    [Serializable]
    public class VFXControlData
    {
        public VFXController vfxController;
        public bool isVfxControllerInExplosion;
        public bool isVfxControllerInSpawnExplosion;
        public bool setCustomizationForVFXController;
    }

    [Serializable]
    public class RealisticMoveEffect
    {
        public bool isTurnedOn;
        public float maxReachedHeight;
        public float tripPart = 0.5f;
        public float forcedYOnHMap;
    }

    public enum EntityTargetLocation
    {
        Procedural,
        Feet,
        AfterKillTarget,
        ShootOffset,
        HitTarget
    }

    /// <summary>
    /// Added only in the point overload. With skill.Range 10 and a 12-unit throw, maxRange is
    /// max(15, 12) + 10 = 25.
    /// </summary>
    public const float aditionalMaxRange = 10f;
    public BulletPosEvent onExplode;
    public BulletHitEvent onHit;
    [HideInInspector]
    public Assets._Controllable.BasicEntity.IAttackerControllable attacker;
    [HideInInspector]
    protected float damage;
    /// <summary>
    /// In point mode this is a helper object named "BulletTarget: " plus the bullet's name, kept
    /// across pool uses. In entity mode it is the entity's transform or one of its sub-transforms.
    /// </summary>
    [HideInInspector]
    public Transform target;
    public Transform spawnExplosionPrefab;
    public SpawnRotation spawnExplosionRotation;
    public Transform explosionPrefab;
    public ExplosionRotation explosionRotation;
    public TerrainExplosionDrawer terrainExplosionPref;
    public bool localParentExplosion;
    public Transform afterHitEffect;
    public Transform afterKillPrefab;
    public Transform afterHitLocalHeroEffect;
    public bool useExpectedEndRotForExpl;
    public SpawnPosition spawnPosition;
    public float speed;
    public EntityTargetLocation enityTargetLocation;
    [HideInInspector]
    public Skill skill;
    [HideInInspector]
    public BulletEffect originalPrefab;
    /// <summary>
    /// Its active state copies whether the attacker's main renderer is enabled at launch.
    /// </summary>
    public GameObject partToFowDeactivate;
    /// <summary>
    /// On Release this child is moved under the effect manager and kept alive for
    /// partToLeaveLifetime seconds. Only after that is the bullet handed back to the pool.
    /// </summary>
    public Transform partToLeaveBeforeDestroy;
    public float partToLeaveLifetime;
    public bool destroyPartToLeaveOnRupt;
    /// <summary>
    /// Captured in Awake and restored in OnLeavePartBeforeDestroy, so a reused bullet gets its part
    /// back as it was.
    /// </summary>
    private Transform partToLeaveStartParent;
    private AutoDeactivate partToLeaveDeactivate;
    private bool partToLeaveWasActiveOnStart;
    public VFXControlData vfxControlData;
    public Lightning lightning;
    public RealisticMoveEffect realisticMoveEffect;
    public ChainyAnim chainyEffectAnim;
    protected ChainyAnim createdAnim;
    public FlyStyle flyStyle;
    public float flyStyleFactor = 1f;
    public float flyStyleYRange = 1f;
    public float flyStyleXZRange = 1f;
    /// <summary>
    /// Update compares this with the squared XZ distance, so 0.1 means about 0.32 units.
    /// </summary>
    public float minMagnitudeExplodeRange = 0.1f;
    public bool missAlly;
    /// <summary>
    /// Seconds after initTime during which IsSending holds the bullet at the attacker's shoot start
    /// position.
    /// </summary>
    public float sendWaitTime;
    public float lockTimeAfterSend;
    public float forceYOverTarrainForTarget;
    /// <summary>
    /// Update explodes once the bullet sits more than this far below the terrain height; with the
    /// default it must sink 100000 units.
    /// </summary>
    public float acceptedYUnderTerrain = 100000f;
    public float targetYOverTerrain;
    public bool navmeshSensitive;
    public bool forceFollowSender;
    public bool debugBreak;
    protected Transform trans;
    /// <summary>
    /// Advanced by each movement step; compared with maxRange, and in arc mode divided by
    /// expectedFlownRange to give progress.
    /// </summary>
    protected float flownRange;
    protected float expectedFlownRange;
    protected float expectedTimeReach;
    protected int skillLevelAfterActivate;
    protected Vector3 targetOffset = Vector3.zero;
    /// <summary>
    /// Used as-is only when Initialize gets no skill.
    /// </summary>
    protected float maxRange = 17f;
    protected float initTime;
    protected UnityEngine.Transform explosion;
    protected IPoolableEffect explosionPoolable;
    protected Quaternion expectedEndRotation;
    protected bool deactivateNextTime;
    protected bool isFakeBullet;
    protected bool isExploded;
    protected Vector3 startSpawnPosition;
    protected Assets._Controllable.BasicEntity.Entity entityTarget;

    /// <summary>
    /// When vfxControlData exists, its controller is returned even if that field is null; the base
    /// controller is used only when vfxControlData itself is null.
    /// </summary>
    public override VFXController VfxController
    {
        get
        {
            if (vfxControlData != null)
            {
                return vfxControlData.vfxController;
            }
            return base.VfxController;
        }
    }

    /// <summary>
    /// Caches the transform and records the leftover part's original parent and active state,
    /// before any use can move the part.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        trans = Transform;
        if (partToLeaveBeforeDestroy)
        {
            partToLeaveStartParent = partToLeaveBeforeDestroy.parent;
            partToLeaveWasActiveOnStart = partToLeaveBeforeDestroy.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Runs on every enable, so on each reuse from the pool, giving subclasses a per-activation
    /// hook.
    /// </summary>
    private void OnEnable()
    {
        UniqueAwake();
    }

    protected virtual void UniqueAwake()
    {
    }

    /// <summary>
    /// Aims at a fixed world point through the helper target transform. With a null attacker it
    /// logs and returns, leaving every field from the previous use untouched.
    /// </summary>
    public virtual void Initialize(Vector3 targetPosition, Assets._Controllable.BasicEntity.IAttackerControllable attacker, float dmg, Skill skill)
    {
        if (attacker == null)
        {
            Debug.LogError("NULL attacker! for " + name);
            return;
        }
        // Infinite speed makes Update snap to the aim point and explode on the first frame after
        // the send window.
        if (speed == 0f)
        {
            speed = float.PositiveInfinity;
        }
        if (forceYOverTarrainForTarget != 0f)
        {
            targetPosition.y = HeightMap.GetHeight(targetPosition) + forceYOverTarrainForTarget;
        }
        // Applied after the forceYOverTarrainForTarget adjustment, so when both are non-zero this
        // height wins.
        if (realisticMoveEffect.isTurnedOn && realisticMoveEffect.forcedYOnHMap != 0f)
        {
            targetPosition.y = HeightMap.GetHeight(targetPosition) + realisticMoveEffect.forcedYOnHMap;
        }
        // Only a helper made here is moved. An entity transform left over from an entity-mode use
        // gets a fresh helper instead, so setting its position cannot move that entity.
        if (target == null || !target.name.StartsWith("BulletTarget: "))
        {
            target = new GameObject("BulletTarget: " + name).transform;
            target.parent = Singleton<EffectManager>.instance.transform;
        }
        target.position = targetPosition;
        // Хак для всех атак направленных на точку
        if (skill != null && (skill.Type == SkillType.FrontShot || skill.Type == SkillType.LineShot || skill.Type == SkillType.LineShotCutTarget))
        {
            // Keeps x and z and raises y to at least the terrain height plus the attacker's shoot
            // offset height. Target y 0, terrain 2 and offset y 1.5 give max(0, 3.5) = 3.5.
            if (enityTargetLocation != EntityTargetLocation.Feet)
            {
                Transform transform = target;
                float x = target.position.x;
                Vector3 position = target.position;
                float y = position.y;
                float height = HeightMap.GetHeight(target.position);
                Vector3 shootOffset = attacker.ShootOffset;
                float num = Mathf.Max(y, height + shootOffset.y);
                Vector3 position2 = target.position;
                transform.position = new Vector3(x, num, position2.z);
            }
        }
        this.attacker = attacker;
        damage = dmg;
        // The bullet must be placed before LookAt, because the heading depends on where it starts.
        // The rotation is then flattened to yaw only, and that yaw is kept for after-hit effects.
        SetSpawnPosition();
        trans.LookAt(targetPosition, Vector3.up);
        expectedEndRotation = (trans.rotation = Quaternion.Euler(0f, trans.rotation.eulerAngles.y, 0f));
        // The spawn effect appears only while the attacker's main renderer is enabled.
        if (spawnExplosionPrefab != null && attacker.MainRenderer.enabled)
        {
            Transform transform2 = EffectManager.CreateFxEffect(spawnExplosionPrefab, null, base.transform.position, base.transform.rotation, attacker.Id);
            if (spawnExplosionRotation == SpawnRotation.LocalParent)
            {
                transform2.parent = attacker.Trans;
                transform2.localRotation = Quaternion.identity;
            }
            else if (spawnExplosionRotation == SpawnRotation.LookAt)
            {
                transform2.LookAt(targetPosition);
                transform2.parent = Singleton<EffectManager>.instance.trans;
            }
            else if (spawnExplosionRotation == SpawnRotation.LookAtY)
            {
                transform2.LookAt(targetPosition, Vector3.up);
                transform2.rotation = Quaternion.Euler(0f, transform2.rotation.eulerAngles.y, 0f);
                transform2.parent = Singleton<EffectManager>.instance.trans;
            }
            else
            {
                transform2.parent = Singleton<EffectManager>.instance.trans;
            }
            if (vfxControlData != null && vfxControlData.isVfxControllerInSpawnExplosion)
            {
                transform2.GetComponent<VFXController>().SetCustomizationSettings(skill, (IHeroControllable)attacker);
            }
        }
        this.skill = skill;
        if (skill != null)
        {
            skillLevelAfterActivate = skill.Level;
            // The limit covers the larger of 1.5 times the skill range and the real throw
            // distance, plus the fixed margin.
            maxRange = Mathf.Max(skill.Range * 1.5f, (attacker.Position - targetPosition).magnitude) + aditionalMaxRange;
            if (vfxControlData != null && vfxControlData.vfxController != null)
            {
                vfxControlData.vfxController.SetPerLvlSettings(skill.Level);
                if (vfxControlData.setCustomizationForVFXController)
                {
                    vfxControlData.vfxController.SetCustomizationSettings(skill, (IHeroControllable)attacker);
                }
            }
        }
        if (flyStyle == FlyStyle.Sinus)
        {
            // A sinus path covers more ground than a straight line, so the limit is doubled, for
            // example 25 to 50.
            maxRange *= 2f;
        }
        // These are cleared because the pooled object keeps the previous flight's values.
        targetOffset = Vector3.zero;
        entityTarget = null;
        flownRange = 0f;
        // Only the horizontal distance counts here, which matches the XZ progress used by arc
        // movement; the entity overload uses the full 3D distance.
        expectedFlownRange = new Vector2(targetPosition.x - attacker.Position.x, targetPosition.z - attacker.Position.z).magnitude;
        // Estimated arrival time matches the per-frame step in Update, where speed * deltaTime * 50
        // is the distance moved per frame, so speed * 50 is the distance moved per second.
        // Example: distance 20 and speed 0.2 give 10 per second; 20 / 10 is 2 seconds, and that
        // quotient is added to Time.time as the arrival estimate.
        expectedTimeReach = Time.time + expectedFlownRange / (speed * 50f);
        
        if (chainyEffectAnim != null)
        {
            // The chain animation links the bullet to the attacker's shoot offset transform when
            // that exists, and otherwise to the attacker's root transform.
            createdAnim = EffectManager.CreateFxEffect(chainyEffectAnim.transform).GetComponent<ChainyAnim>();
            if (attacker.LocalEntity.MainRendererComponent != null && attacker.LocalEntity.ShootOffsetTransform)
            {
                createdAnim.SetTheFollowTarget(base.transform, attacker.LocalEntity.ShootOffsetTransform);
            }
            else
            {
                createdAnim.SetTheFollowTarget(base.transform, attacker.Trans);
            }
        }
        if (partToFowDeactivate)
        {
            partToFowDeactivate.SetActive(attacker.MainRenderer.enabled);
        }
        PrepareLightning();
        isExploded = false;
        startSpawnPosition = base.transform.position;
        // A bullet that rides with its sender never reaches a target, so it is made to explode
        // after 10 seconds.
        if (forceFollowSender)
        {
            StartCoroutine(AutoExplodeIn(10f));
        }
        // Set last; this starts the IsSending and IsLockingCast windows.
        initTime = Time.time;
    }

    /// <summary>
    /// Aims at an entity. The entity component is read from the given transform, and
    /// enityTargetLocation then chooses which transform and which offset are followed.
    /// </summary>
    public virtual void Initialize(Transform target, Assets._Controllable.BasicEntity.IAttackerControllable attacker, float dmg, Skill skill)
    {
        if (attacker == null)
        {
            Debug.LogError("NULL attacker! for " + name);
            return;
        }
        if (speed == 0f)
        {
            speed = float.PositiveInfinity;
        }
        this.target = target;
        entityTarget = target.GetComponent<Assets._Controllable.BasicEntity.Entity>();
        MainRenderer mainRendererComponent = entityTarget.MainRendererComponent;
        switch (enityTargetLocation)
        {
            case EntityTargetLocation.Procedural:
                // Procedural aims at afterKillTarget when the victim is under 40% life, for
                // example 30 of 100 gives 0.3. Otherwise it aims at hitTarget, or at the entity
                // plus its shoot offset.
                if (mainRendererComponent != null && mainRendererComponent.afterKillTarget != null && entityTarget.Life / (float)entityTarget.MaxLife < 0.4f)
                {
                    this.target = mainRendererComponent.afterKillTarget;
                    targetOffset = Vector3.zero;
                }
                else if (entityTarget)
                {
                    if (mainRendererComponent != null && mainRendererComponent.hitTarget)
                    {
                        this.target = mainRendererComponent.hitTarget;
                        targetOffset = Vector3.zero;
                    }
                    else
                    {
                        targetOffset = entityTarget.ShootOffset;
                    }
                }
                else
                {
                    targetOffset = Vector3.zero;
                }
                break;
            case EntityTargetLocation.AfterKillTarget:
                if (mainRendererComponent != null && mainRendererComponent.afterKillTarget)
                {
                    this.target = mainRendererComponent.afterKillTarget;
                }
                else
                {
                    // Without an afterKillTarget, the entity's own transform is used with no
                    // offset.
                    this.target = entityTarget.Trans;
                }
                targetOffset = Vector3.zero;
                break;
            case EntityTargetLocation.Feet:
                targetOffset = Vector3.zero;
                break;
            case EntityTargetLocation.ShootOffset:
                // A real shoot offset transform is preferred; otherwise the entity is followed
                // with its numeric shoot offset added.
                if (entityTarget.ShootOffsetTransform)
                {
                    this.target = entityTarget.ShootOffsetTransform;
                    targetOffset = Vector3.zero;
                }
                else
                {
                    targetOffset = entityTarget.ShootOffset;
                }
                break;
            case EntityTargetLocation.HitTarget:
                // Without a hitTarget, the passed transform stays the target.
                if (mainRendererComponent != null && mainRendererComponent.hitTarget)
                {
                    this.target = mainRendererComponent.hitTarget;
                    targetOffset = Vector3.zero;
                }
                break;
        }
        this.attacker = attacker;
        damage = dmg;
        SetSpawnPosition();
        // Faces the passed transform, not a substituted sub-transform, and the same passed
        // transform is used at 401 for the distance.
        trans.LookAt(target, Vector3.up);
        expectedEndRotation = (trans.rotation = Quaternion.Euler(0f, trans.rotation.eulerAngles.y, 0f));
        if (spawnExplosionPrefab != null && attacker.MainRenderer.enabled)
        {
            // Here the spawn effect is instantiated at the bullet's pose; spawnExplosionRotation
            // is not consulted.
            Transform transform = (Transform)UnityEngine.Object.Instantiate(spawnExplosionPrefab, trans.position, trans.rotation);
            transform.parent = Singleton<EffectManager>.instance.trans;
            if (vfxControlData != null && vfxControlData.isVfxControllerInSpawnExplosion)
            {
                transform.GetComponent<VFXController>().SetCustomizationSettings(skill, (IHeroControllable)attacker);
            }
        }
        this.skill = skill;
        if (skill != null)
        {
            skillLevelAfterActivate = skill.Level;
            // No distance term or margin here. Range 10 gives 15, or 30 with Sinus.
            maxRange = skill.Range * 1.5f;
            if (vfxControlData != null && vfxControlData.vfxController != null)
            {
                vfxControlData.vfxController.SetPerLvlSettings(skill.Level);
                if (vfxControlData.setCustomizationForVFXController)
                {
                    vfxControlData.vfxController.SetCustomizationSettings(skill, (IHeroControllable)attacker);
                }
            }
        }
        if (flyStyle == FlyStyle.Sinus)
        {
            maxRange *= 2f;
        }
        flownRange = 0f;
        expectedFlownRange = (target.position - attacker.Position).magnitude;
        expectedTimeReach = Time.time + expectedFlownRange / (speed * 50f);
        if (chainyEffectAnim != null)
        {
            createdAnim = EffectManager.CreateFxEffect(chainyEffectAnim.transform).GetComponent<ChainyAnim>();
            if (attacker.LocalEntity.MainRendererComponent != null && attacker.LocalEntity.ShootOffsetTransform)
            {
                createdAnim.SetTheFollowTarget(base.transform, attacker.LocalEntity.ShootOffsetTransform);
            }
            else
            {
                createdAnim.SetTheFollowTarget(base.transform, attacker.Trans);
            }
        }
        if (partToFowDeactivate)
        {
            partToFowDeactivate.SetActive(attacker.MainRenderer.enabled);
        }
        PrepareLightning();
        isExploded = false;
        startSpawnPosition = base.transform.position;
        if (forceFollowSender)
        {
            StartCoroutine(AutoExplodeIn(10f));
        }
        initTime = Time.time;
    }

    /// <summary>
    /// Default and ShootOffset both use the attacker position plus its shoot offset. Torso has no
    /// case and falls to default. When a LeftHand or Torso transform is missing, it logs and leaves
    /// the position unchanged.
    /// </summary>
    private void SetSpawnPosition()
    {
        switch (spawnPosition)
        {
            case SpawnPosition.Default:
            case SpawnPosition.ShootOffset:
                trans.position = attacker.Position + attacker.ShootOffset;
                break;
            case SpawnPosition.Feet:
                trans.position = attacker.Position;
                break;
            case SpawnPosition.HeightMap:
                {
                    Vector3 position = attacker.Position;
                    position.y = HeightMap.GetHeight(position);
                    trans.position = position;
                    break;
                }
            case SpawnPosition.LeftHand:
                if (attacker.LocalEntity.MainRendererComponent != null && attacker.LocalEntity.MainRendererComponent.leftHandOffsetTransform != null)
                {
                    trans.position = attacker.LocalEntity.MainRendererComponent.leftHandOffsetTransform.position;
                }
                else
                {
                    Debug.LogError("No left hand assigned for: " + attacker.EntityName, this);
                }
                break;
            default:
                if (attacker.LocalEntity.MainRendererComponent == null || attacker.LocalEntity.MainRendererComponent.TorsoTransform == null)
                {
                    Debug.LogError("No torso assigned for: " + attacker.EntityName);
                }
                else
                {
                    trans.position = attacker.LocalEntity.MainRendererComponent.TorsoTransform.position;
                }
                break;
        }
    }

    /// <summary>
    /// Any exception during a frame is logged and the bullet is released, so a broken flight does
    /// not keep running.
    /// </summary>
    public virtual void Update()
    {
        try
        {
            // During the send window the bullet stays at the shoot start and does not move. If the
            // attacker is stunned, moved, dead, banned or teleporting, it explodes at the end of
            // the frame.
            if (IsSending)
            {
                trans.position = attacker.ShootStartPosition;
                if (CheckForRupt())
                {
                    ForceExplode();
                }
                return;
            }
            if (target == null)
            {
                return;
            }
            // Recomputed every frame, so a moving target is followed.
            Vector3 position = target.position + targetOffset;
            trans.LookAt(position);
            Vector3 vector = position - trans.position;
            float num = vector.SqrMagnitudeXZ();
            // The distance here is the squared horizontal distance; a bullet sunk too deep under
            // the terrain also explodes.
            if (num < minMagnitudeExplodeRange || HeightMap.GetHeight(trans.position) - acceptedYUnderTerrain > trans.position.y)
            {
                Explode();
                return;
            }
            if (forceFollowSender)
            {
                trans.position = attacker.Position;
                trans.rotation = attacker.Trans.rotation;
            }
            else if (speed != float.PositiveInfinity)
            {
                // Distance per frame. At speed 0.2 and deltaTime 0.02, the step is 0.2 units.
                float num2 = speed * Time.deltaTime * 50f;
                vector.Normalize();
                if (flyStyle == FlyStyle.Sinus)
                {
                    // The phase is 2π times flyStyleFactor times the share of maxRange flown,
                    // shifted by the aim point's x or z. The offset is sideways, along (z, -x) of
                    // the flight direction, plus vertical, and the vector is not renormalized, so
                    // the step length varies.
                    float num3 = Mathf.Sin(position.x + 6.28318548f * flyStyleFactor * (flownRange / maxRange));
                    float num4 = Mathf.Cos(position.z + 6.28318548f * flyStyleFactor * (flownRange / maxRange));
                    Vector3 b = new Vector3(vector.z * num3 * flyStyleXZRange, flyStyleYRange * num3, (0f - vector.x) * num4 * flyStyleXZRange);
                    vector += b;
                }
                if (!realisticMoveEffect.isTurnedOn)
                {
                    // Squared step against squared XZ distance. A 0.5 step (0.25) against 0.4
                    // remaining (0.16) snaps the bullet onto target.position, without the offset,
                    // and explodes.
                    if (num2 * num2 >= num)
                    {
                        trans.position = target.position;
                        Explode();
                        return;
                    }
                    flownRange += num2;
                    Vector3 position2 = trans.position + vector * num2;
                    if (targetYOverTerrain != 0f)
                    {
                        // Blends y toward the terrain height plus targetYOverTerrain, weighted by
                        // min(step, 1). Step 0.25, terrain 2, offset 1 and y 5 give 3 × 0.25 + 5 ×
                        // 0.75 = 4.5.
                        float num5 = ((num2 < 1f) ? num2 : 1f);
                        float height = HeightMap.GetHeight(position2);
                        position2.y = (height + targetYOverTerrain) * num5 + position2.y * (1f - num5);
                    }
                    if (navmeshSensitive)
                    {
                        float y = position2.y;
                        Vector3 clampedPosition = AstarPath.active.GetNearest(position2).clampedPosition;
                        // When the bullet is more than 0.1 units from the nearest navmesh point, x
                        // and z snap onto the navmesh and y is kept.
                        if ((position2 - clampedPosition).sqrMagnitude > 0.01f)
                        {
                            position2 = clampedPosition;
                            position2.y = y;
                        }
                    }
                    trans.position = position2;
                }
                else
                {
                    // Arc mode moves only horizontally along the direction, and the height is
                    // computed separately below.
                    vector.y = 0f;
                    vector.Normalize();
                    flownRange += num2 * Mathf.Sqrt(vector.x * vector.x + vector.z * vector.z);
                    Vector3 position3 = trans.position + vector * num2;
                    float num6 = flownRange / expectedFlownRange + realisticMoveEffect.tripPart;
                    float num7 = realisticMoveEffect.maxReachedHeight * (1f - realisticMoveEffect.tripPart);
                    float a = Mathf.Lerp(attacker.Position.y + attacker.ShootOffset.y, position.y, flownRange / expectedFlownRange);
                    // The base height is lerped from the attacker's shoot height to the aim y by
                    // progress, and a sine bump is added. With tripPart 0.5 and maxReachedHeight
                    // 4, progress 0 gives sin(π × 0.25) × 2 ≈ 1.41, and progress 0.5 or more gives
                    // 2.
                    position3.y = Mathf.Sin(3.14159274f * Mathf.Min(1f, num6) * (1f - realisticMoveEffect.tripPart)) * num7 + a;
                    // Facing the next point before moving makes the bullet tilt along the arc.
                    trans.LookAt(position3);
                    trans.position = position3;
                    // Past the estimated arrival time the bullet snaps onto the aim point and
                    // explodes, so a mis-estimated arc still ends. This happens only when a skill
                    // is set.
                    if (skill != null && expectedTimeReach < Time.time)
                    {
                        trans.position = position;
                        Explode();
                        return;
                    }
                }
            }
            else
            {
                trans.position = position;
                Explode();
                return;
            }
            // Ground-targeted Pos and Line skills still explode at the end of their range; other
            // bullets are released without hitting anything.
            if (flownRange > maxRange)
            {
                if (skill && (skill.TargetingType == Skill.TargetType.Pos || skill.TargetingType == Skill.TargetType.Line))
                {
                    Explode();
                }
                else
                {
                    Release();
                }
            }
            return;
        }
        catch (Exception ex)
        {
            Debug.Log("Out of fly range or error " + name + "\n" + ex, this);
            Release();
        }
    }

    /// <summary>
    /// Chooses the explosion visual, then applies the effect to the entity target. An explosion
    /// left from an earlier pool use is released, or destroyed after 2 s, before a new one is made.
    /// </summary>
    protected virtual void Explode()
    {
        try
        {
            Vector3 position = target.position + targetOffset;
            // Skill-less bullets and the attacker's simple attack bullet use the victim's
            // forceHitEffect when it has one, instead of explosionPrefab.
            if ((skill == null || (attacker.SimpleAttackBullet && originalPrefab.name == attacker.SimpleAttackBullet.name)) && entityTarget != null && entityTarget.forceHitEffect != null)
            {
                if (explosion)
                {
                    if (explosionPoolable)
                    {
                        explosionPoolable.Release();
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(explosion.gameObject, 2f);
                    }
                }
                explosion = EffectManager.CreateFxEffect(entityTarget.forceHitEffect, Singleton<EffectManager>.instance.trans, position, CalcExplosionRotation(), attacker.Id);
                // When the explosion has no Autodestroy, this stays null, and the next replacement
                // destroys it instead of releasing it.
                explosionPoolable = explosion.GetComponent<Autodestroy>();
            }
            else if (!explosion && explosionPrefab != null)
            {
                explosion = EffectManager.CreateFxEffect(explosionPrefab, Singleton<EffectManager>.instance.trans, position, CalcExplosionRotation(), attacker.Id);
                explosionPoolable = explosion.GetComponent<Autodestroy>();
            }
            else if (explosion && explosionPrefab != null)
            {
                if (explosionPoolable)
                {
                    explosionPoolable.Release();
                }
                else
                {
                    UnityEngine.Object.Destroy(explosion.gameObject, 2f);
                }
                explosion = EffectManager.CreateFxEffect(explosionPrefab, Singleton<EffectManager>.instance.trans, position, CalcExplosionRotation(), attacker.Id);
                explosionPoolable = explosion.GetComponent<Autodestroy>();
            }

            if (explosion)
            {
                if (localParentExplosion)
                {
                    // Attaches the explosion to the target so it moves with it.
                    explosion.parent = target;
                }
                if (vfxControlData != null && vfxControlData.isVfxControllerInExplosion)
                {
                    explosion.GetComponent<VFXController>().SetCustomizationSettings(skill, (IHeroControllable)attacker);
                }
            }
            if (terrainExplosionPref != null)
            {
                TerrainExplosionDrawer terrainExplosionDrawer = (TerrainExplosionDrawer)UnityEngine.Object.Instantiate(terrainExplosionPref);
                terrainExplosionDrawer.SetPosition(trans.position, skill.ExplosionRange);
            }
            if (skill && !string.IsNullOrEmpty(skill.SpawnUnit))
            {
                Singleton<SpawnManager>.instance.CreateSpawn(skill, trans.position, string.Empty, null);
            }
            // Pos and Line skills deal no direct damage here. Enemies get HandleHit, and same-team
            // targets get HandleSupport with damage as the amount.
            if (!skill || (skill.TargetingType != Skill.TargetType.Pos && skill.TargetingType != Skill.TargetType.Line))
            {
                if (entityTarget.IsAlive)
                {
                    if (entityTarget.EntityTeam != attacker.EntityTeam)
                    {
                        StartAfterHitEffect(entityTarget.Position);
                        entityTarget.Controller.HandleHit(damage, TrueSender, skill, false);
                        if (onHit != null)
                        {
                            onHit(entityTarget);
                        }
                        if (skill != null)
                        {
                            UseEntityTargetEffect(entityTarget);
                        }
                        // Life below 1 after the hit counts as a kill for the after-kill effect.
                        if (entityTarget.Life < 1f && afterKillPrefab != null)
                        {
                            SetAfterKillPrefab(entityTarget);
                        }
                    }
                    else
                    {
                        entityTarget.Controller.HandleSupport(damage, TrueSender, skill);
                        if (onHit != null)
                        {
                            onHit(entityTarget);
                        }
                    }
                }
            }
        }
        catch (Exception message)
        {
            Debug.LogError(string.Concat(message, " for: ", name));
            Debug.Log("Skill OriginalPrefab Attacker\n" + skill + " " + originalPrefab + " " + attacker);
        }
        if (onExplode != null)
        {
            onExplode(trans.position);
        }
        Release();
    }

    /// <summary>
    /// Unknown enum values fall back to identity, as None does.
    /// </summary>
    public Quaternion CalcExplosionRotation()
    {
        if (explosionRotation == ExplosionRotation.None)
        {
            return Quaternion.identity;
        }
        if (explosionRotation == ExplosionRotation.Procedural)
        {
            return trans.rotation;
        }
        if (explosionRotation == ExplosionRotation.OnlyYAngle)
        {
            return Quaternion.Euler(0f, trans.rotation.eulerAngles.y, 0f);
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Notifies the skill and unparents the bullet. It then decides whether a leftover part
    /// outlives it, and only after that returns to the pool or deactivates.
    /// </summary>
    public override void Release()
    {
        if (skill != null)
        {
            skill.ReleaseBullet(this);
        }
        Transform.parent = null;
        if (isFakeBullet)
        {
            return;
        }
        isExploded = true;
        // The part is kept unless destroyPartToLeaveOnRupt is set and the attacker is ruptured at
        // this moment.
        bool leavePart = !destroyPartToLeaveOnRupt || !CheckForRupt();
        if (leavePart)
        {
            LeavePartBeforeDestroy();
        }
        // For skill-less and simple attack bullets, the explosion is also ended here: released, or
        // destroyed after 4 s.
        if (skill == null || (attacker != null && attacker.SimpleAttackBullet && originalPrefab.name == attacker.SimpleAttackBullet.name))
        {
            if (explosion != null)
            {
                Autodestroy component = explosion.GetComponent<Autodestroy>();
                if (component)
                {
                    component.Release();
                }
                else
                {
                    UnityEngine.Object.Destroy(explosion.gameObject, 4f);
                }
            }
        }
        // While a part lingers, the bullet is only deactivated; the pool return comes later from
        // OnLeavePartBeforeDestroy.
        if (partToLeaveBeforeDestroy && !IsSending && leavePart)
        {
            base.gameObject.SetActive(false);
        }
        else
        {
            base.Release();
        }

        // Cleared so the next user of this pooled bullet does not inherit these callbacks.
        onExplode = null;
        onHit = null;
    }

    /// <summary>
    /// Detaches the part so it survives the bullet's deactivation. AutoDeactivate is added once and
    /// reused, and the part is reactivated on later uses. Emission stops so the part shows only
    /// what was already emitted.
    /// </summary>
    public void LeavePartBeforeDestroy()
    {
        if (partToLeaveBeforeDestroy && !IsSending)
        {
            // Returns without detaching when no EffectManager instance exists.
            if (Singleton<EffectManager>.instance == null)
            {
                return;
            }
            partToLeaveBeforeDestroy.parent = Singleton<EffectManager>.instance.trans;
            if (partToLeaveDeactivate == null)
            {
                partToLeaveDeactivate = partToLeaveBeforeDestroy.gameObject.AddComponent<AutoDeactivate>();
                partToLeaveDeactivate.activeTime = partToLeaveLifetime;
            }
            else
            {
                partToLeaveBeforeDestroy.gameObject.SetActive(true);
            }
            partToLeaveDeactivate.enabled = true;
            // Any earlier subscription is removed first, so a reused bullet holds only one.
            partToLeaveDeactivate.onDeactivate -= OnLeavePartBeforeDestroy;
            partToLeaveDeactivate.onDeactivate += OnLeavePartBeforeDestroy;
            if (vfxControlData != null && vfxControlData.vfxController != null)
            {
                vfxControlData.vfxController.DisableEmission();
            }
        }
    }

    /// <summary>
    /// Puts the part back as recorded in Awake before the bullet re-enters the pool, so the next
    /// use finds it attached.
    /// </summary>
    private void OnLeavePartBeforeDestroy()
    {
        partToLeaveBeforeDestroy.parent = partToLeaveStartParent;
        partToLeaveBeforeDestroy.gameObject.SetActive(partToLeaveWasActiveOnStart);
        partToLeaveDeactivate.enabled = false;
        base.Release();
    }

    public void StartAfterHitEffect(Vector3 pos)
    {
        if (afterHitEffect && trans)
        {
            // Uses the launch yaw when useExpectedEndRotForExpl is set, and otherwise the bullet's
            // current rotation.
            EffectManager.CreateFxEffect(afterHitEffect, Singleton<EffectManager>.instance.trans, pos, (!useExpectedEndRotForExpl) ? trans.rotation : expectedEndRotation);
        }
    }

    public void StartAfterHitLocalHeroEffect(Vector3 pos)
    {
        if (afterHitLocalHeroEffect)
        {
            EffectManager.CreateFxEffect(afterHitLocalHeroEffect, Singleton<EffectManager>.instance.trans, pos, Quaternion.identity);
        }
    }

    /// <summary>
    /// Credited in HandleHit and HandleSupport; the skill's sender takes priority over the attacker
    /// when a skill is set.
    /// </summary>
    public Assets._Controllable.BasicEntity.IAttackerControllable TrueSender
    {
        get
        {
            if (skill == null)
            {
                return attacker;
            }
            return skill.TrueSender;
        }
    }

    protected void UseEntityTargetEffect(Assets._Controllable.BasicEntity.IEntityControllable victim)
    {
        if (skill.TargetEffect == EntitySkillEffect.None)
        {
            return;
        }
        if (skill.TargetEffect == EntitySkillEffect.Push)
        {
            Vector3 vector = victim.Position - trans.position;
            // Push sends the victim to a point ExplosionRange from the bullet. A victim 2 units
            // away with range 5 is sent 3 units further out.
            Vector3 point = victim.Position + vector.normalized * (skill.ExplosionRange - vector.magnitude);
            Skill.CauseEntityEffect(skill.TargetEffect, victim, point);
        }
        else
        {
            Vector3 vector2 = victim.Position - attacker.Position;
            // Other effects use a point on the attacker's radius, in the victim's direction.
            Skill.CauseEntityEffect(skill.TargetEffect, victim, attacker.Position + vector2.normalized * attacker.Radius);
        }
    }

    public void SetAfterKillPrefab(Assets._Controllable.BasicEntity.IEntityControllable victim)
    {
        MainRenderer mainRendererComponent = victim.LocalEntity.MainRendererComponent;
        // Skipped while the victim is morphed or has no afterKillTarget; the effect is parented to
        // that target.
        if (mainRendererComponent != null && mainRendererComponent.afterKillTarget != null && victim.CurrentMorphEffect == null)
        {
            EffectManager.CreateFxEffect(afterKillPrefab, mainRendererComponent.afterKillTarget, mainRendererComponent.afterKillTarget.position, trans.rotation);
        }
    }

    protected void ShowSkillAreaRing()
    {
    }

    public void ForceExplode()
    {
        // Ignored while pooled; otherwise the explosion is deferred to the end of the frame.
        if (!isInPool)
        {
            StartCoroutine(ForceExplodeCoroutine());
        }
    }

    protected virtual IEnumerator ForceExplodeCoroutine()
    {
        yield return new WaitForEndOfFrame();
        Explode();
    }

    protected IEnumerator UpdateFowDeactivate()
    {
        while (trans == null || attacker == null)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Creates the lightning at the bullet and points it at the current target; the local variable
    /// hides the field of the same name.
    /// </summary>
    private void PrepareLightning()
    {
        if (lightning)
        {
            Lightning lightning = EffectManager.CreateFxEffect(this.lightning, Singleton<EffectManager>.instance.trans, trans.position, trans.rotation);
            lightning.SetTarget(target);
        }
    }

    public bool IsSending
    {
        get
        {
            // With initTime 10 and sendWaitTime 0.5, this is true until 10.5. IsLockingCast with a
            // lockTimeAfterSend of 0.3 lasts until 10.8.
            return initTime + sendWaitTime > Time.time;
        }
    }

    public bool IsLockingCast
    {
        get
        {
            return initTime + sendWaitTime + lockTimeAfterSend > Time.time;
        }
    }

    public bool IsExploded
    {
        get
        {
            return isExploded;
        }
    }

    /// <summary>
    /// Any one of these attacker states counts as a rupt.
    /// </summary>
    protected bool CheckForRupt()
    {
        return attacker.IsStunned || attacker.IsForcedToMove || attacker.State == Assets._Controllable.BasicEntity.EntityState.Dead || attacker.IsWorldBaned || attacker.State == Assets._Controllable.BasicEntity.EntityState.Teleport;
    }

    /// <summary>
    /// Started only for forceFollowSender bullets.
    /// </summary>
    private IEnumerator AutoExplodeIn(float time)
    {
        yield return new WaitForSeconds(time);
        ForceExplode();
    }

    private void OnDestroy()
    {
        // StartAfterHitEffect checks trans before use.
        trans = null;
    }
}
