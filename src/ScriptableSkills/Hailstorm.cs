/*
 * Casts a thunder strike that damages and slows enemies in a radius, then chains through ice
 * reflections kept by skill 0. Every 0.75 s the nearest reflection within range of the last blast
 * is consumed and detonated, with damage reduced each step. Activate fixes damage, slow and range
 * for the cast. The shared fields dmg, explosionRange and lastExplosionPos then carry state
 * between the chained HailStorm calls until no reflection is found.
 */
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using QTree;
using System.Collections.Generic;
using UnityEngine;

namespace ScriptableSkills
{
    public class Hailstorm : ScriptableSkill
    {
        private string dmgStr;
        private string slowFactorStr;
        private string dmgDecraseFactorStr;

        private EntityBoost slow;

        private float dmg;
        private float slowFactor;
        private float dmgDecreaseFactor;

        /// <summary>
        /// The radius currently used for both the hit area and the reflection search. It is
        /// ExplosionRange for the first strike and SecondaryRange for every reflection blast.
        /// </summary>
        private float explosionRange;

        //customisations
        private float customDmg;
        private float customRadius;
        private float customRange;

        private Vector3 lastExplosionPos;

        public Hailstorm()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            slowFactorStr = GetScriptableVal(SkillDescriptionStatisticType.Slow);
            dmgDecraseFactorStr = GetScriptableVal(SkillDescriptionStatisticType.DamageDecraseOnNextHit);
            slow = new EntityBoost(0f, false, BoostType.MSpeed, 3f, hero, skillParent,string.Empty);
        }

        public override void PostInitialize()
        {
            // Customisation adds to radius and range permanently at setup, and damage uses a
            // multiplier of 1 plus slot 0.
            customDmg = CustomizationValue(0) + 1;
            customRange = CustomizationValue(1);
            customRadius = CustomizationValue(2);
            skillParent.ExplosionRange += customRadius;
            skillParent.Range += customRange;

        }

        public override bool Activate(Vector3 pos)
        {
            dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;
            dmgDecreaseFactor = CalcStr(dmgDecraseFactorStr);
            slowFactor = CalcStr(slowFactorStr);
            explosionRange = skillParent.ExplosionRange;

            var thunderFx = EffectManager.CreateFxEffect(skillParent.FXEffects[(int)UsedFX.Thunder],
                                                 Singleton<EffectManager>.instance.trans, pos, Quaternion.identity);
            FindAndSetCustomizationForVFX(thunderFx);
            
            // The first hit uses the full ExplosionRange, and only then is the range switched to
            // SecondaryRange for the chain.
            HitInRange(pos);

            lastExplosionPos = pos;
            explosionRange = skillParent.SecondaryRange;

            skillParent.RunFunAfterTime(HailStorm, 0.25f);

            return true;
        }

        void HailStorm()
        {
            // Damage drops before each reflection blast, including the first. With dmg 100 and
            // factor 0.2, the blasts deal 80, then 64, then 51.2.
            dmg -= dmg*dmgDecreaseFactor;

            lastExplosionPos = ExplodeReflectionOnPosition(lastExplosionPos);

            // Vector3.zero is the "no reflection found" result and stops the chain.
            if (lastExplosionPos != Vector3.zero && dmg > -1)
            {
                skillParent.RunFunAfterTime(HailStorm, 0.75f);
            }
        }

        private Vector3 ExplodeReflectionOnPosition(Vector3 pos)
        {
            Transform nearestT = null;
            object o = null;
            List<Transform> list = null;

            // Reflections are read as a Transform list that skill 0 stores in its ScriptableData.
            if (hero.GetSkill(0).ScriptableData.TryGetValue((int)ReflectionInIce.ScriptableType.Transforms, out o))
            {
                // Starts just past range squared, so only reflections whose squared distance is
                // below range² + 1 can be chosen, and the closest one wins.
                float minDist = explosionRange*explosionRange + 1;
                list = (List<Transform>) o;

                for (int i = 0; i < list.Count; i++)
                {
                    var t = list[i];

                    if (t != null)
                    {
                        float curDist = (t.position - pos).sqrMagnitude;

                        if (curDist < minDist)
                        {
                            nearestT = t;
                            minDist = curDist;
                        }
                    }
                }
            }

            if (nearestT == null)
            {
                return Vector3.zero;
            }
            else
            {
                pos = nearestT.position;
                // The reflection is removed from the shared list and destroyed, so each one
                // explodes only once.
                list.Remove(nearestT);
                Object.Destroy(nearestT.gameObject);

                HitInRange(pos);
                var audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.HailstormColdExplosion);
                Singleton<AudioManager>.instance.PlaySpecialEvent(hero, audioEvent, pos,float.PositiveInfinity);
                EffectManager.CreateFxEffect(skillParent.FXEffects[(int) UsedFX.Hailstorm],Singleton<EffectManager>.instance.trans, pos,
                                             Quaternion.identity);
                return pos;
            }
        }

        void HitInRange(Vector3 pos)
        {
            // Circle search on the XZ plane; allies, buildings and untargetable entities are
            // skipped.
            var targets = QuadTreeFinder.FindCircle(new Vector2(pos.x, pos.z), explosionRange);

            foreach (var target in targets)
            {
                if (!target.IsTargetable || target.EntityTeam == hero.EntityTeam || target.IsBuilding)
                    continue;

                target.Controller.HandleHit(dmg, hero, skillParent, false);
                if (target.IsMover)
                {
                    // The slow is a fraction of the target's base move speed, applied as a
                    // negative boost for 3 s. With base 4 and factor 0.25, the value is -1.
                    slow.val = -slowFactor*((Mover)target).MoveSpeedBaseValue;
                    target.Controller.HandleEntityBoost(slow);
                }
            }
        }

        enum UsedFX
        {
            Thunder,
            Hailstorm
        }

    }
}
