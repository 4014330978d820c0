/*
 * Skill script for a timed mounted charge. Activate applies disarm, chanceToBeSeen and speed
 * boosts, spawns a horse effect, moves the hero's rig Root onto the horse and starts Ride. Ride
 * reschedules itself every 0.5 s to hit nearby enemies and lay slowing line triggers behind the
 * hero. It ends the charge when time runs out, the hero dies or is world-banned, or the stance is
 * Idle. A stacking life boost grows on enemy hero kills, adds flat damage per stack to each tick,
 * and is cut on respawn.
 */
using System;
using System.Linq;
using UnityEngine;
using Assets._Animations.CustomAnimationControllers;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class LeadingCavalry : ScriptableSkill
    {
        private enum UsedFx
        {
            ChangeExplosion,
            Horse
        }

        #region Customization Fields
        public float customDmg;
        public float customUptime;
        public float customSpeed;
        #endregion

        public float dmg;
        public float slowFactor;

        public string dmgStr;
        public string slowStr;
        public EntityBoost speedUp;
        public EntityBoost disarm;
        public EntityBoost slow;
        public EntityBoost solider;
        public EntityBoost silence;
        public EntityBoost chanceToBeSeen;

        private float endRideTime;
        private Vector3 lastAttackPos;
        private Autodestroy horseAutodestroy;
        private Transform rootOfHeroRend;
        private EredinAnimController animController;
        private bool riding;
        private AudioEvent audioEvent;
        private AudioEmitterManaged audioEmitter;
        private GameObject vfxWrathKing;

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Damage);
            slowStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Slow);

            hero.Controller.onHandleKill += OnHandleKill;
            hero.LocalEntity.onStateChanged += OnStateChange;
        }

        public override void PostInitialize()
        {
            // Customization value 0 plus 1 is a damage multiplier: 0.25 gives 1.25.
            customDmg =     CustomizationValue(0) + 1;
            customUptime =  CustomizationValue(1);
            customSpeed =   CustomizationValue(2);
            // Must run before the boosts below are built, since their durations read WorkTime.
            skillParent.WorkTime += customUptime;
            // The boost value is the gap between 3.5 plus customSpeed and the hero's base move
            // speed: with a base of 3 and no customization it is 0.5.
            speedUp =       new EntityBoost(3.5F + customSpeed - hero.MoveSpeedBaseValue, true, BoostType.MSpeed, skillParent.WorkTime, hero, skillParent);
            disarm =        new EntityBoost(1, true, BoostType.Disarm, skillParent.WorkTime, hero, skillParent);
            silence =       new EntityBoost(1, true, BoostType.Silenced, skillParent.WorkTime, hero, skillParent);
            // Its value is set per victim in OnTriggerHit before each use.
            slow =          new EntityBoost(0, false, BoostType.MSpeed, 2F, hero, skillParent);
            chanceToBeSeen = new EntityBoost(10, false, BoostType.ChanceToBeSeen, 2F,  hero, skillParent);
            // One stack of this life boost per soldier; the stack count feeds Ride's damage bonus.
            solider =       new EntityBoost(0, true, BoostType.Life, 10000, hero, skillParent, "WildHuntSolider", skillParent.NameHashCode + 10, 15);

            AttachSoliderBoost();
        }

        public override bool Activate()
        {
            // A second activation during a ride only sets the Idle stance and stops movement; the
            // next Ride tick sees Idle and ends the charge.
            if (riding && endRideTime > Time.time)
            {
                hero.Stance = AnimStance.Idle;
                hero.MoveTargetPosition = hero.Position;
                skillParent.ActivationTime = NetworkManager.instance.ServerTimeInSeconds;
                return true;
            }

            // Damage and slow are computed once per activation and stay fixed for every tick of
            // the ride.
            dmg = ScaleToAP(CalcStr(dmgStr) * customDmg);
            slowFactor = CalcStr(slowStr);
            endRideTime = Time.time + skillParent.WorkTime;
            // A zero position marks that no tick has run yet, so the first Ride tick lays no
            // trigger.
            lastAttackPos = Vector3.zero;

            hero.Stance = AnimStance.Walk;

            hero.Controller.HandleEntityBoost(disarm);
            hero.Controller.HandleEntityBoost(this.chanceToBeSeen);
            hero.Controller.HandleEntityBoost(speedUp);

            riding = true;
            Ride();

            EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.ChangeExplosion],
                EffectManager.Transform,
                hero.Position,
                Quaternion.identity);

            Transform rendComponentTrans = ((Component) hero.LocalEntity.MainRendererComponent).transform;

            var bir = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Horse], rendComponentTrans, hero.Position, hero.Rotation);
            // The horse's Autodestroy lives for WorkTime, and its destroy callback OnHorseDestroy
            // puts the rig back.
            horseAutodestroy = bir.GetOrAddComponent<Autodestroy>();
            horseAutodestroy.liveTime = skillParent.WorkTime;
            horseAutodestroy.onBeforeAutoDestroy += OnHorseDestroy;

            if (rootOfHeroRend == null)
            {
                rootOfHeroRend = FindRoot(rendComponentTrans);
            }

            EredinHorse comp = bir.GetComponent<EredinHorse>();
            if (comp == null)
            {
                Debug.LogError("DO NOT REMOVE EREDIN HORSE COMPONENT FROM PREFAB - or you can reatach it!");
            }
            else
            {
                // Parenting the rig root to the horse's offset makes the hero's model follow the
                // horse, with local position and rotation zeroed.
                rootOfHeroRend.parent = comp.offset;
                rootOfHeroRend.localPosition = Vector3.zero;
                rootOfHeroRend.localRotation = Quaternion.identity;
            }
            animController = (hero.LocalEntity.animationController as EredinAnimController);

            audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.EredinRiding);
            audioEmitter = Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audioEvent, hero.Trans, skillParent.WorkTime);

            // The effect object is looked up once, by a name containing VFX_WrightKing among the
            // renderer's direct children. It is hidden for the ride and shown again in
            // OnHorseDestroy.
            if (vfxWrathKing == null)
            {
                for (int i = 0; i < rendComponentTrans.childCount; i++)
                {
                    Transform t = rendComponentTrans.GetChild(i);
                    if (t.name.Contains("VFX_WrightKing"))
                    {
                        this.vfxWrathKing = t.gameObject;
                        break;
                    }
                }
            }

            if (this.vfxWrathKing)
            {
                this.vfxWrathKing.SetActive(false);
            }

            return true;
        }

        /// <summary>
        /// Returns the direct child named exactly Root, or logs an error and falls back to the
        /// first child.
        /// </summary>
        private Transform FindRoot(Transform rendComponentTrans)
        {
            for (int i = 0; i < rendComponentTrans.childCount; i++)
            {
                Transform t = rendComponentTrans.GetChild(i);
                if (t.name == "Root")
                {
                    return t;
                }
            }
            Debug.LogError("Unable to find Root");
            return rendComponentTrans.GetChild(0);
        }

        private void OnHorseDestroy(GameObject obj)
        {
            // Moves the rig back under the renderer transform and clears its local offset,
            // rotation and scale.
            rootOfHeroRend.parent = ((Component) hero.LocalEntity.MainRendererComponent).transform;
            rootOfHeroRend.localPosition = Vector3.zero;
            rootOfHeroRend.localRotation = Quaternion.identity;
            rootOfHeroRend.localScale = Vector3.one;

            if (animController)
            {
                animController.SetOutOfHorse();
            }
            if (this.audioEvent != null)
            {
                if (this.audioEmitter != null)
                {
                    this.audioEmitter.StopPlaying(audioEvent);
                }

                AudioEvent stopEvent = skillParent.GetAudioEvent(SkillAudioEventCode.EredinRidingStop);
                Singleton<AudioManager>.instance.PlaySpecialEvent(hero, stopEvent, hero.Position, float.PositiveInfinity);
            }
            if (this.vfxWrathKing)
            {
                this.vfxWrathKing.SetActive(true);
            }

        }

        private void Ride()
        {
            // Any of these ends the charge; the Idle case covers both a second Activate and a
            // respawn, since OnStateChange also sets Idle.
            if (endRideTime <= Time.time || 
                hero.State == EntityState.Dead || 
                hero.IsWorldBaned ||
				hero.Stance == AnimStance.Idle)
            {
                endRideTime = 0;
                hero.Stance = AnimStance.Idle;

                riding = false;

                skillParent.ActivationTime = NetworkManager.instance.ServerTimeInSeconds;
                hero.Controller.HandleRemoveEntityBoost(disarm);
                hero.Controller.HandleRemoveEntityBoost(chanceToBeSeen);
                hero.Controller.HandleRemoveEntityBoost(speedUp);
                hero.MoveTargetPosition = hero.Position;

                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.ChangeExplosion],
                    EffectManager.Transform,
                    hero.Position,
                    Quaternion.identity);

                // Cuts the horse's remaining lifetime to zero unless it is already back in its
                // pool.
                if (horseAutodestroy != null && !horseAutodestroy.IsInPool)
                {
                    horseAutodestroy.liveTime = 0;
                }
                if (animController)
                {
                    animController.SetOutOfHorse();
                }
                return;
            }

            // While riding, each tick sets ActivationTime 10 s before the current server time; the
            // end branch and a second Activate set it to the current time.
            skillParent.ActivationTime = NetworkManager.instance.ServerTimeInSeconds - 10f;

            int count = CalcSolidersCount();
            // Each soldier stack adds 3 flat damage per tick: 4 stacks add 12 to dmg.
            float solidersDmgScale = 3 * count;

            // Enemies within ExplosionRange are hit on every 0.5 s tick; allies and untargetable
            // entities are skipped.
            var targets = QTree.QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.ExplosionRange);
            foreach (var target in targets)
            {
                if (target.EntityTeam == hero.EntityTeam || !target.IsTargetable)
                {
                    continue;
                }
                target.Controller.HandleHit(dmg + solidersDmgScale, hero, skillParent);
            }

            if (lastAttackPos != Vector3.zero)
            {
                GameObject go = new GameObject("CavalryTrigger");
                SkillTrigger trigger = go.AddComponent<SkillTrigger>();
                // The line runs from the previous tick's position to the current one, so the trail
                // covers the ground ridden since then. The remaining ride time is passed as the
                // last argument.
                trigger.Initialize(SkillTriggerType.Line, new Vector2[] { this.hero.QuadTreePosition, lastAttackPos.ToVec2XZ() }, 0.5F, skillParent.ExplosionRange, (endRideTime - Time.time));
                trigger.onEntityTrigger += OnTriggerHit;
            }

            lastAttackPos = hero.Position;

            // Ride reschedules itself until the end branch returns without rescheduling.
            skillParent.RunFunAfterTime(Ride, 0.5f);
        }

        private void OnTriggerHit(Entity victim, SkillTrigger arg2)
        {
            if (victim.IsMover)
            {
                if (victim.EntityTeam == hero.EntityTeam)
                {
                    return;
                }

                // One shared boost is reused, so its value is rewritten per victim: base speed 3
                // with slowFactor 0.4 gives -1.2.
                slow.val = -((Mover)victim).MoveSpeedBaseValue * slowFactor;
                victim.Controller.HandleEntityBoost(slow);
            }
        }

        private void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
        {
            // Leaving the Dead state ends any ride and sets the soldier stacks to half, rounded
            // up, with at least one: 5 become 3, 1 stays 1, 0 becomes 1.
            if (before == EntityState.Dead)
            {
                hero.Stance = AnimStance.Idle;
                endRideTime = 0;
                // Read before the removal below, so the new count is based on the stacks held at
                // death.
                int count = CalcSolidersCount();
                count = Mathf.Max(1, Mathf.CeilToInt(count * 0.5f));
                hero.Controller.HandleRemoveEntityBoost(solider);
                for (int i = 0; i < count; i++)
                {
                    hero.Controller.HandleEntityBoost(solider);
                }
            }
        }

        public int CalcSolidersCount()
        {
            return GetStackCount(solider.Name, hero.LifeBoosts);
        }

        private void OnHandleKill(IEntityControllable victim, KillState killState)
        {
            // Only a kill of an enemy hero, not an assist, while the hero's life exceeds its
            // regen, adds a stack.
            if (victim.EntityTeam != hero.EntityTeam && victim.EntityType == EType.Hero && hero.Life > hero.LifeRegen && killState != KillState.Assist)
            {
                AttachSoliderBoost();
            }
        }

        public void AttachSoliderBoost()
        {
            // Each stack is worth 1 percent of max base life, recomputed when added: 2000 gives
            // 20.
            solider.val = hero.MaxBaseLife * 0.01f;
            hero.Controller.HandleEntityBoost(solider);
        }
    }
}
