/*
 * Turns the hero into a bear or a wolf depending on the chosen target. Casting on an enemy stuns
 * it if it can move, morphs the hero into bear form and slides the hero past the target. Casting
 * on a same-team target summons wolves in a ring around it, sets them on the nearest enemy found,
 * and morphs the hero into wolf form. UpdateStats then reapplies the form's full boost set every
 * 1.5 seconds until the stance returns to human, and at that point OnStanceChange removes the
 * latest set and unmorphs the hero.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable;
using System.Collections.Generic;
using Assets._Controllable._EntityPreferences;
using QTree;

namespace ScriptableSkills
{
    public class Shapeshift : ScriptableSkill
    {
        private string stunTimeStr;
        private string wolvesCountStr;
        private string wolfMorphName;
        private string bearMorphName;
        private string wolfSpawnName;

        private string wolfHpRegenChange;
        private string wolfRange;
        private string wolfAttackBoost;
        private string wolfASpeedBoost;
        private string wolfArmorResistChange;
        private string wolfMSpeed;
        private string bearHpBoost;
        private string bearHpRengeBoost;
        private string bearRange;
        private string bearAttackSpeed;
        private string bearArmorBoost;
        private string bearMSpeed;

        private EntityBoost stun;
        private List<EntityBoost> lastBoosts;
        private EntityBoost bearRangeBoost;
        private EntityBoost bearASpeedBoost;
        private EntityBoost wolfRangeBoost;
        private EntityBoost wolfMSpeedBoost;
        private EntityBoost bearMSpeedBoost;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // commands must hold seventeen entries in this fixed order: entries 2 to 4 are morph
            // and spawn names, and the rest are formulas.
            stunTimeStr = commands[0];
            wolvesCountStr = commands[1];
            wolfMorphName = commands[2];
            bearMorphName = commands[3];
            wolfSpawnName = commands[4];
            wolfHpRegenChange = commands[5];
            wolfRange = commands[6];
            wolfAttackBoost = commands[7];
            wolfASpeedBoost = commands[8];
            wolfArmorResistChange = commands[9];
            wolfMSpeed = commands[10];
            bearHpBoost = commands[11];
            bearHpRengeBoost = commands[12];
            bearRange = commands[13];
            bearAttackSpeed = commands[14];
            bearArmorBoost = commands[15];
            bearMSpeed = commands[16];

            // The stun starts with a duration of 0 and gets its real duration from the formula on
            // each cast, so this one object is reused.
            stun = new EntityBoost(1f, false, BoostType.Stunned, 0f, hero, skillParent);

            ((Hero)hero.LocalEntity).onStanceChange += OnStanceChange;
        }

        public override bool Activate(IEntityControllable target)
        {
            // An enemy target leads to the bear branch; any same-team target leads to the wolf
            // branch.
            if (target.EntityTeam != hero.EntityTeam)
            {
                if (target.IsMover)
                {
                    float stunTime = CalcStr(stunTimeStr);
                    stun.activeTime = stunTime;
                    target.Controller.HandleEntityBoost(stun);
                }

                hero.Stance = (int)StanceType.BearForm;
                // A duration of 1000000 keeps the morph in place; the form ends through the stance
                // change to human, not through expiry.
                hero.Morph(EffectManager.GetMorphPrefab(bearMorphName), 1000000);
                // The destination lies past the target, on the side away from the hero: a hero at
                // x=0, a target at x=5 and radii of 1 and 1 give x=7.
                hero.Controller.SlideToPosition(target.Position - (hero.Position - target.Position).normalized * (hero.Radius+target.Radius), 0.5f);
                
            }
            else
            {
                IEntityControllable closestTarget = null;
                // The starting minimum lies far above any squared distance inside the 6 by 6
                // search box.
                float minRangeSq = 10000000;
                // The box reaches 3 units to each side of the target in x and z.
                List<Entity> targets = QuadTreeFinder.FindRect(target.Position.x-3, target.Position.z-3, 6, 6);
                foreach (Entity entity in targets)
                {
                    // Untargetable entities and the hero's own team are never candidates.
                    if (!entity.IsTargetable || entity.EntityTeam == hero.EntityTeam)
                        continue;
                    float rangeSq = (entity.Position - target.Position).sqrMagnitude;
                    if (rangeSq < minRangeSq)
                    {
                        closestTarget = entity;
                        minRangeSq = rangeSq;
                    }
                }

                float wolvesCount = CalcStr(wolvesCountStr);
                // The wolves are spaced evenly around the circle; 4 wolves give steps of 90
                // degrees.
                float rotationStep = 360 / wolvesCount;
                float a = 0;
                for (int i=0; i<(int)wolvesCount; i++)
                {
                    // Each wolf sits ExplosionRange from the target; at angle 0 sin is 0 and cos
                    // is 1, so the first wolf lands along +z.
                    float dmgX = target.Position.x + Mathf.Sin(a * 0.017444445f) * skillParent.ExplosionRange;
                    float dmgZ = target.Position.z + Mathf.Cos(a * 0.017444445f) * skillParent.ExplosionRange;

                    ISpawnControllable spawn = SpawnManager.instance.CreateSpawn(skillParent, new Vector3(dmgX, target.Position.y, dmgZ), wolfSpawnName);
                    // If no enemy was found, or no spawn came back, that wolf gets no attack
                    // target.
                    if (closestTarget != null && spawn != null)
                    {
                        ((IAttackingSpawnControllable)spawn).AttackTarget = closestTarget;
                    }
                    a += rotationStep;
                }

                hero.Morph(EffectManager.GetMorphPrefab(wolfMorphName), 1000000);
                hero.Stance = (int)StanceType.WolfForm;
            }

            // Range and speed boosts hold the difference between the formula value and the hero's
            // stat read at cast time; a formula range of 2 against a current range of 6 yields -4.
            wolfRangeBoost = new EntityBoost(CalcStr(wolfRange)-hero.AttackRange, true, BoostType.AttackRange, 1000000, hero, skillParent, "Wolf", skillParent.NameHashCode+2);
            wolfMSpeedBoost = new EntityBoost(CalcStr(wolfMSpeed) - hero.MoveSpeed, true, BoostType.MSpeed, 1000000, hero, skillParent, "Wolf", skillParent.NameHashCode + 7);
            // The boosts for both forms are built on every cast, but UpdateStats uses only the set
            // that matches the stance.
            bearRangeBoost = new EntityBoost(CalcStr(bearRange)-hero.AttackRange, true, BoostType.AttackRange, 1000000, hero, skillParent, "Bear", skillParent.NameHashCode+3);
            bearASpeedBoost = new EntityBoost(CalcStr(bearAttackSpeed)-hero.AttackSpeed, true, BoostType.ASpeed, 1000000, hero, skillParent, "Bear", skillParent.NameHashCode+4);
            bearMSpeedBoost = new EntityBoost(CalcStr(bearMSpeed) - hero.MoveSpeed, true, BoostType.MSpeed, 1000000, hero, skillParent, "Bear", skillParent.NameHashCode+6);

            UpdateStats();

            return true;
        }

        private void OnStanceChange(IHeroControllable sender, int before, int after)
        {
            if (after == (int)StanceType.HumanForm)
            {
                // lastBoosts holds the set from the most recent UpdateStats run, so only those
                // boost objects are removed.
                foreach (EntityBoost boost in lastBoosts)
                {
                    hero.Controller.HandleRemoveEntityBoost(boost);
                }

                // Restores the MagicBullet attack that UpdateStats replaced with Melee.
                hero.SimpleAttackBullet = EffectManager.GetBulletPrefabByName("MagicBullet");
                hero.UnMorph();
            }
        }

        private void UpdateStats()
        {
            // Returning here without rescheduling ends the 1.5 second loop once the hero is human
            // again.
            if (hero.Stance == (int)StanceType.HumanForm)
                return;

            if (hero.Stance == (int)StanceType.WolfForm)
            {
                // Wolf attack, attack speed, magic resist and armor come straight from formulas,
                // with wolfArmorResistChange feeding both resistances, and each boost in the set
                // gets its own NameHashCode offset from 2 to 7.
                lastBoosts = new List<EntityBoost>()
                {
                    new EntityBoost(CalcStr(wolfAttackBoost), true, BoostType.Attack, 1000000, hero, skillParent, "Wolf", skillParent.NameHashCode+3),
                    new EntityBoost(CalcStr(wolfASpeedBoost), true, BoostType.ASpeed, 1000000, hero, skillParent, "Wolf", skillParent.NameHashCode+4),
                    new EntityBoost(CalcStr(wolfArmorResistChange), true, BoostType.MagicResist, 1000000, hero, skillParent, "Wolf", skillParent.NameHashCode+5),
                    new EntityBoost(CalcStr(wolfArmorResistChange), true, BoostType.Armor, 1000000, hero, skillParent, "Wolf", skillParent.NameHashCode+6),
                    wolfRangeBoost,
                    wolfMSpeedBoost
                };
            }
            else
            {
                // Bear life, life regen and armor come straight from formulas, beside the stored
                // speed and range boosts, with NameHashCode offsets 1 to 6.
                lastBoosts = new List<EntityBoost>()
                {
                    new EntityBoost(CalcStr(bearHpBoost), true, BoostType.Life, 1000000, hero, skillParent, "Bear", skillParent.NameHashCode+1),
                    new EntityBoost(CalcStr(bearHpRengeBoost), true, BoostType.LifeRegen, 1000000, hero, skillParent, "Bear", skillParent.NameHashCode+2),
                    new EntityBoost(CalcStr(bearArmorBoost), true, BoostType.Armor, 1000000, hero, skillParent, "Bear", skillParent.NameHashCode+5),
                    bearMSpeedBoost,
                    bearASpeedBoost,
                    bearRangeBoost
                };
            }

            hero.SimpleAttackBullet = EffectManager.GetBulletPrefabByName("Melee");
            // New boost objects for the formula stats are created on every refresh and applied
            // together in one call.
            hero.Controller.HandleEntityBoosts(lastBoosts);
            
            // Rescheduling keeps the boosts reapplied every 1.5 seconds for as long as a beast
            // form lasts.
            skillParent.RunFunAfterTime(UpdateStats, 1.5f);
        }
    }
}
