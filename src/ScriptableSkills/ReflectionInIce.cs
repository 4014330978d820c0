/*
 * Activation picks the targetable enemy nearest the cast point within explosion range, damages
 * every targetable enemy around that target, and half a second later spawns an ice reflection at
 * the target's position. Each reflection's Transform is appended to a list kept in
 * skillParent.ScriptableData under the Reflection key, so other code can read it through
 * Reflections. Each reflection also gets an area trigger that slows and damages enemy movers. A
 * death handler spawns a hailstorm trigger at the hero that damages, slows and stacks enemies.
 * PostInitialize must run before Activate, since it sets the damage multiplier that would
 * otherwise leave dmg at zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets._Client;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;

using UnityEngine;

namespace ScriptableSkills
{
    public class ReflectionInIce : ScriptableSkill
    {
        private string dmgStr;
        private string slowFactorStr;
        /// <summary>
        /// Recomputed on every Activate and read later by HitTarget.
        /// </summary>
        private float dmg;
        private ISpawnControllable lastShield;
        private EntityBoost slow;
        private EntityBoost mistSlow;
        private float slowFactor;
        private float customDmg, customRadius, customSlow;
        /// <summary>
        /// Maps a victim Id to the Time.time when a hailstorm stack was last added to it.
        /// </summary>
        private Hashtable lastPassiveStackAdd;
        private Color iceAllyColor = new Color(0.89f, 0.89f, 0.89f);
        private Color iceEnemyColor = new Color(0.89f, 0.1f, 0.1f);

        private enum UsedFX
        {
            Reflection,
            ReflectionExplode,
            SkillExplosion,
            PassiveHailstorm
        }

        /// <summary>
        /// Keys of what this skill keeps in its ScriptableData for other skills to read.
        /// </summary>
        public enum ScriptableType
        {
            /// <summary>
            /// Shares the integer value of UsedFX.Reflection, which is the ScriptableData key under
            /// which CreateReflection stores its list.
            /// </summary>
            Transforms = (int)UsedFX.Reflection
        }

        public ReflectionInIce()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Damage);
            slowFactorStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Slow);

            // One shared boost whose value starts at zero; OnReflectionTrigger overwrites val
            // before each use.
            slow = new EntityBoost(0f, false, BoostType.MSpeed, 1.5f, hero, skillParent, string.Empty, -1);
        }

        private void InitCustomization()
        {
            // The customization value is offset by one so that zero gives a multiplier of 1; for
            // example, 0.25 gives 1.25.
            customDmg = CustomizationValue(0) + 1;
            customRadius = CustomizationValue(1);
            customSlow = CustomizationValue(2);

            // Adds to the range cumulatively, so each extra call widens it again.
            skillParent.ExplosionRange += customRadius;
        }
        public override bool Activate(Vector3 pos)
        {
            // Multiplied by customDmg, so it stays zero if InitCustomization has not run.
            dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;
            slowFactor = CalcStr(slowFactorStr);

            List<Entity> entities = QTree.QuadTreeFinder.FindCircle(new Vector2(pos.x, pos.z), skillParent.ExplosionRange);

            Entity target = null;
            // Compared against squared distances, so only entities closer than 100 units can be
            // chosen.
            float dist = 10000;
            for (int i = 0; i < entities.Count; ++i)
            {
                if (!entities[i].IsTargetable || entities[i].EntityTeam == hero.EntityTeam)
                {
                    continue;
                }

                float curDist = (entities[i].Position - pos).sqrMagnitude;
                if (curDist < dist)
                {
                    dist = curDist;
                    target = entities[i];
                }
            }

            if (target != null)
            {
                HitTarget(target);
            }

            // Reports success even when no enemy was in range.
            return true;
        }

        private void ShowExplosion(Vector3 pos)
        {
            EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFX.SkillExplosion], EffectManager.instance.trans, pos, Quaternion.identity);
        }

        private void HitTarget(Entity target)
        {
            // The reflection spawns 0.5 seconds later; the target travels as an object and is cast
            // back in the private overload.
            GameManager.instance.StartFunctionAfterTime(
                CreateReflection,
                0.5f,
                target);

            // The area is centred on the chosen target rather than on the cast point, and it
            // includes the target itself.
            List<Entity> entities = QTree.QuadTreeFinder.FindCircle(
                    target.QuadTreePosition,
                    skillParent.ExplosionRange);

            for (int i = 0; i < entities.Count; ++i)
            {
                if (!entities[i].IsTargetable || entities[i].EntityTeam == hero.EntityTeam)
                {
                    continue;
                }

                entities[i].Controller.HandleHit(dmg, hero, skillParent);

            }
        }

        private void CreateReflection(System.Object target)
        {
            Entity entity = (Entity)target;
            CreateReflection(entity.Position, entity);
        }

        /// <summary>
        /// Returns null until the first reflection has been created.
        /// </summary>
        public List<Transform> Reflections
        {
            get
            {
                System.Object o;
                skillParent.ScriptableData.TryGetValue((int)UsedFX.Reflection, out o);
                return o as List<Transform>;
            }
        }

        public void CreateReflection(Vector3 position, IEntityControllable reflectionTarget)
        {
            System.Object tmpO = null;
            List<Transform> reflections = null;
            // Creates the list lazily and stores it, so later calls and Reflections share one
            // instance.
            if (!skillParent.ScriptableData.TryGetValue((int)UsedFX.Reflection, out tmpO))
            {
                reflections = new List<Transform>();
                skillParent.ScriptableData[(int)UsedFX.Reflection] = reflections;
            }
            else
            {
                reflections = (List<Transform>)tmpO;
            }

            Transform trans = EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFX.Reflection], EffectManager.instance.trans, position, Quaternion.identity);
			// A snapshot of the hero's current pose is baked only at medium quality or above, and
			// only for visible hero targets. Otherwise the effect keeps its default mesh.
			if ((int)QualityManager.instance.GameQuality >= (int)Quality.Med && reflectionTarget.EntityType == EType.Hero && reflectionTarget.MainRenderer.isVisible)
            {
				SkinnedMeshRenderer srcSkinnedMeshRenderer = (reflectionTarget.MainRenderer as SkinnedMeshRenderer);
				if (srcSkinnedMeshRenderer != null)
                {
					// Each reflection gets its own new baked mesh.
					Mesh mesh = new Mesh();
					srcSkinnedMeshRenderer.BakeMesh(mesh);
                    mesh.name = "ReflectionFromTriss";
                    
                    // we either have a meshfilter that holds the crystal mesh, in which case we replace that or we have a second skinned mesh renderer
					MeshFilter reflectionMeshFilter = trans.GetComponentInChildren<MeshFilter>();
					if (reflectionMeshFilter != null)
					{
						reflectionMeshFilter.mesh = mesh;
						reflectionMeshFilter.transform.rotation = reflectionTarget.MainRenderer.transform.rotation;
					}
					else
					{
						SkinnedMeshRenderer reflectionSkinnedMeshRenderer = trans.GetComponentInChildren<SkinnedMeshRenderer>();
						reflectionSkinnedMeshRenderer.sharedMesh = mesh;
						reflectionSkinnedMeshRenderer.transform.rotation = reflectionTarget.MainRenderer.transform.rotation;
					}
                }
            }


            // The tint is relative to the local player's team. With no local hero, Team.West is
            // assumed.
            Team team = Team.West;
            if (PlayerManager.instance.LocalHero != null)
            {
                team = PlayerManager.instance.LocalHero.EntityTeam;
            }
            trans.GetComponentInChildren<Renderer>().material.SetColor("_Color", 
                team == hero.EntityTeam ? 
                iceAllyColor :
                iceEnemyColor);

            // Plays the explode effect when the reflection object is disabled.
            trans.gameObject.AddComponent<CreateEffectOnObjectDisable>().effect = skillParent.FXEffects[(int)UsedFX.ReflectionExplode];

            SkillTrigger reflectionTrigger = trans.gameObject.AddComponent<SkillTrigger>();
            reflectionTrigger.Initialize(SkillTriggerType.Area,
                new Vector2[] { new Vector2(position.x,position.z)}, 
                1, 3.5f, 11);

            reflectionTrigger.onEntityTrigger += OnReflectionTrigger;
            reflections.Add(trans);
        }

        private void OnReflectionTrigger(Entity e,  SkillTrigger skill)
        {
            if (!e.IsMover || !e.IsTargetable || e.EntityTeam == hero.EntityTeam)
            {
                return;
            }

            Mover mover = (Mover)e;
            // The slow scales with the mover's base speed; for example, slowFactor 0.3, customSlow
            // 0.1 and a base speed of 5 give a value of -2.
            slow.val = -(slowFactor + customSlow) * mover.MoveSpeedBaseValue;
            e.Controller.HandleEntityBoost(slow);
            // Deals 1% of maximum life on each trigger callback.
            e.Controller.HandleHit(e.MaxLife * 0.01f, hero, skillParent);
        }

        public override void PostInitialize()
        {
            InitCustomization();
            hero.onDeath += hero_onDeath;

            // The hailstorm boost is attributed to hero.GetSkill(3), and its name "MistSlow" is
            // also used as the stack name.
            mistSlow = new EntityBoost(0f, true, BoostType.MSpeed, 3f, hero, hero.GetSkill(3), "MistSlow", -1);
            lastPassiveStackAdd = new Hashtable();
            hero.LocalEntity.deadHidingStart = 0;
        }

        void hero_onDeath(IEntityControllable obj)
        {
            TriggerPassive();
        }

        private void TriggerPassive()
        {
            // A new trigger object is created on every death.
            GameObject go = new GameObject("TrissPassiveTrigger");
            SkillTrigger trigger = go.AddComponent<SkillTrigger>();

            trigger.Initialize(SkillTriggerType.Area,
                new Vector2[] { hero.QuadTreePosition },
                1, 5, 5);

            trigger.onEntityTrigger += OnHeilstormTrigger;
            EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFX.PassiveHailstorm], EffectManager.instance.trans, HeightMap.CalcPositionWithHeight(hero.Position), Quaternion.identity);
        }

        void OnHeilstormTrigger(Entity victim, SkillTrigger arg2)
        {
            if (victim.EntityTeam == hero.EntityTeam ||
                !victim.IsTargetable ||
                !victim.IsMover)
            {
                return;
            }

            victim.Controller.HandleHit(victim.MaxLife * 0.01f, hero, skillParent);
            // Slows by 10% of the victim's base move speed, applied on every callback.
            mistSlow.val = ((Mover)victim).MoveSpeedBaseValue * -0.1f;
            victim.Controller.HandleEntityBoost(mistSlow);

            // Defaults to 0, so a victim's first stack is added once Time.time exceeds
            // mistSlow.activeTime.
            float lastAdd = 0;
            if (lastPassiveStackAdd.ContainsKey(victim.Id))
            {
                lastAdd = (float)lastPassiveStackAdd[victim.Id];
            }

            // Stacks are added at most once per activeTime window per victim, while the damage and
            // slow above apply on every callback.
            if (Time.time - lastAdd > mistSlow.activeTime)
            {
                lastPassiveStackAdd[victim.Id] = Time.time;
                EffectManager.CreateStack(skillParent.StackEffects[0], mistSlow.Name, (IEntityControllable)victim, true);
            }
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();

            // Unsubscribes so the destroyed skill no longer spawns hailstorms on death.
            if (hero != null)
            {
                hero.onDeath -= hero_onDeath;
            }
        }
    }
}
