/*
 * Marks enemy heroes hit by the bullet with an armor reduction. After the skill's work time, it
 * drops arrows around every marked hero that damage and slow nearby enemies. Activate computes the
 * values, clears the hit list and schedules HitTargets. OnBulletHit fills that list in between, so
 * a mark landing after HitTargets has run is not struck. Customization values loaded in
 * PostInitialize adjust the damage, slow and armor reduction.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using System.Collections.Generic;
using UnityEngine;

namespace ScriptableSkills
{
    public class SquirrelMark : ScriptableSkill
    {
        private string dmgStr;
        private string slowFactorStr;
        private string armorReduceStr;

        private EntityBoost markBoost;
        private EntityBoost slowBoost;

        private float dmg;
        private float slowFactor;


        private List<IHeroControllable> heroesHit;

        private float customDmgScale;
        private float customSlow;
        private float customADebuff;

        /// <summary>
        /// Indexes into the skill's FXEffects array.
        /// </summary>
        private enum UsedFx : int
        {
            Mark = 0,
            Arrows = 1,
        }

        public SquirrelMark()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(0);
            slowFactorStr = GetScriptableVal(1);
            armorReduceStr = GetScriptableVal(2);

            // Its value is set in Activate. It lasts for the work time, matching the mark effect's
            // lifetime.
            markBoost = new EntityBoost(0f, false, BoostType.Armor, skillParent.WorkTime, hero, skillParent);

            // Its value is set per entity in HitTargets from that entity's base move speed.
            slowBoost = new EntityBoost(0f, false, BoostType.MSpeed, 3f, hero, skillParent,
            "Squirrel Arrow Slow", skillParent.NameHashCode + 10, 1);
        }

        public override void PostInitialize()
        {
            base.PostInitialize();

            // A customization value of 0.2 gives a damage scale of 1.2.
            customDmgScale = CustomizationValue(0) + 1f;
            customSlow = CustomizationValue(1);
            customADebuff = CustomizationValue(2);
        }


        public override bool Activate(Vector3 pos)
        {
            dmg = ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
            slowFactor = CalcStr(slowFactorStr) + customSlow;
            // Stored as a negative value: an armor reduction of 10 plus a customization of 2 gives
            // -12.
            markBoost.val = -CalcStr(armorReduceStr) - customADebuff;
            heroesHit = new List<IHeroControllable>();

            skillParent.RunFunAfterTime(HitTargets, skillParent.WorkTime);

            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            // Only visible, targetable enemy heroes are marked; any other hit does nothing here.
            if (target.EntityTeam != hero.EntityTeam && target.EntityType == EType.Hero && target.IsTargetable && target.IsVisible)
            {
                IHeroControllable targetedHero = (IHeroControllable)target;
                targetedHero.Controller.HandleEntityBoost(markBoost);

                heroesHit.Add(targetedHero);

                Transform mark = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Mark],
                    target.Trans, target.Position, Quaternion.identity);
                // Reuses an Autodestroy already on the effect or adds one, so the mark disappears
                // when the work time ends.
                Autodestroy autodestroyScript = mark.GetComponent<Autodestroy>() ?? mark.gameObject.AddComponent<Autodestroy>();
                autodestroyScript.liveTime = skillParent.WorkTime;
            }
        }

        private void HitTargets()
        {
            // Limits the arrow sound to the first marked hero.
            bool firstTargetEffect = false;

            foreach (IHeroControllable targetedHero in heroesHit)
            {
                Transform arrows = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Arrows],
                    Singleton<EffectManager>.instance.trans, targetedHero.Position, Quaternion.identity);

                if (!firstTargetEffect)
                {
                    AudioEvent hitEvent = skillParent.GetAudioEvent(SkillAudioEventCode.IorvethArrowDrop);
                    Singleton<AudioManager>.instance.PlaySpecialEvent(hero, hitEvent, targetedHero.Position);

                    firstTargetEffect = true;
                }

                // Each marked hero gets its own circle, so an enemy inside several circles is hit
                // and slowed once per circle.
                List<Entity> entities = QuadTreeFinder.FindCircle(targetedHero.QuadTreePosition, skillParent.SecondaryRange);

                foreach (var entity in entities)
                {
                    if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam)
                    {
                        entity.Controller.HandleHit(dmg, hero, skillParent);

                        if (entity.IsMover)
                        {
                            // The slow is relative to base speed: 350 base speed and a factor of
                            // 0.3 give -105.
                            slowBoost.val = -((IMoverControllable)entity).MoveSpeedBaseValue * slowFactor;
                            entity.Controller.HandleEntityBoost(slowBoost);
                        }
                    }
                }
            }
        }
    }
}
