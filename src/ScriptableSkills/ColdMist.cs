/*
 * Dashes the hero to the target point and damages enemies the bullet hits. 0.3 seconds after the
 * bullet explodes, it raises a wall between the two points that stuns enemies along that line.
 * Activate stores beg, end and the damage, which OnBulletHit and SpawnTheWall read later, so
 * Activate must run first. Pearl stacks on a target raise the hit damage.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using System.Collections.Generic;
using UnityEngine;

namespace ScriptableSkills
{
    public class ColdMist : ScriptableSkill
    {
        private string dmgStr;
        private string spawnName;
        private string wallLifeTimeStr;

        private Vector3 beg;
        private Vector3 end;

        private float dmg;
        private int maxStackCount;
        private float wallLifeTime;

        public ColdMist()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = commands[0];
            spawnName = commands[1];
            wallLifeTimeStr = commands[2];
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            // Grants 5% of the hero's current ability power for one cooldown length, before the
            // skill's damage is computed.
            EntityBoost boost = new EntityBoost(hero.AbilityPower * 0.05f, true, BoostType.AbilityPower, skillParent.CoolDown, hero, skillParent);
            hero.Controller.HandleEntityBoost(boost);

            hero.Controller.SlideToPosition(end, 0.2f);

            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);

            this.beg = beg;
            this.end = end;
            maxStackCount = 0;

            // Marks the skill four ids below this one as just activated, using server time.
            hero.GetSkill(skillParent.MyId - 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
            IdaSkillSupport.SwitchToFire(hero);

            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (target.EntityTeam == hero.EntityTeam) return;

            int pearlStacks = GetStackCount("Pearl", target.NonEffectBoosts);
            // Each Pearl stack adds 10%: 200 damage on a target with 3 stacks gives 200 * 1.3 =
            // 260.
            float totalDmg = dmg * (1f + 0.1f * pearlStacks);

            target.Controller.HandleHit(totalDmg, hero, skillParent);

            // Keeps the highest Pearl count among targets hit during this cast; Activate resets it
            // to zero.
            if (pearlStacks > maxStackCount)
            {
                maxStackCount = pearlStacks;
            }
        }

        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);

            skillParent.RunFunAfterTime(SpawnTheWall, 0.3f);
        }

        private void SpawnTheWall()
        {
            // Set before StunEntities, which uses it as the stun duration, so the stun lasts as
            // long as the wall.
            wallLifeTime = CalcStr(wallLifeTimeStr);

            // The wall sits at the midpoint of beg and end. If no spawn is created, the stun below
            // still happens.
            ISpawnControllable spawn = Singleton<SpawnManager>.instance.CreateSpawn(skillParent, (beg + end) * 0.5f, hero.Position, Vector3.one, spawnName, null);
            if (spawn != null)
            {
                spawn.LifeTime = wallLifeTime;
            }

            // Enemies within 2 units of the beg-to-end segment on the ground plane are stunned.
            List<Entity> entities = QuadTreeFinder.FindInLine(new Vector2(beg.x, beg.z), new Vector2(end.x, end.z), 2f);
            StunEntities(entities);
        }

        private void StunEntities(List<Entity> entities)
        {
            // One boost object is shared by every stunned entity.
            EntityBoost boost = new EntityBoost(1f, false, BoostType.Stunned, wallLifeTime, hero, skillParent);

            foreach (var entity in entities)
            {
                if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam)
                {
                    entity.Controller.HandleEntityBoost(boost);
                }
            }
        }
    }
}
