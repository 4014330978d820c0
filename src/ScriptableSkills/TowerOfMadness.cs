/*
 * TowerOfMadness spawns a named entity at the hero and passes it the evaluated stun time and
 * explosion damage as its command strings. It then stuns the hero and grants an armor boost for
 * the spawn's lifetime, and shrinks the hero's transform. TowerOfMaddnessWave damages every entity
 * not on the hero's team within radius 4 of the hero and slows it for one second. It fires at most
 * twice until the sender is found dead.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class TowerOfMadness : ScriptableSkill
    {
        private string spawnName;
        private string lifeTimeStr;
        private string towerStunTime;
        private string towerExplosionDmg;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            spawnName = commands[0];
            lifeTimeStr = commands[1];
            towerStunTime = commands[2];
            towerExplosionDmg = commands[3];
        }

        public override bool Activate()
        {
            float lifeTime = CalcStr(lifeTimeStr);
            ISpawnControllable spawn = SpawnManager.instance.CreateSpawn(skillParent, hero.Position, spawnName);
            if (spawn != null)
            {
                // The formulas are evaluated here and passed as number strings, so the spawn gets
                // fixed values rather than formulas.
                spawn.Commands = new string[]{CalcStr(towerStunTime).ToString(), CalcStr(towerExplosionDmg).ToString()};
                spawn.LifeTime = lifeTime;
                spawn.IsTargetable = false;
            }
            // The stun and the armor boost both last lifeTime, the same value given to the spawn.
            EntityBoost stun = new EntityBoost(1, false, BoostType.Stunned, lifeTime, hero, skillParent, "Tower of Madness");
            EntityBoost retDMG = new EntityBoost(0.2f, true, BoostType.Armor, lifeTime, hero, skillParent, "Tower of Madness");
            hero.Controller.HandleEntityBoost(stun);
            hero.Controller.HandleEntityBoost(retDMG);
            hero.Trans.localScale = new Vector3(0.01f, 0.01f, 0.1f);
            return true;
        }
    }

    public class TowerOfMaddnessWave : ScriptableSkill
    {
        private string dmgStr;
        private string slowStr;
        /// <summary>
        /// Number of waves fired. Activations after the second return false until a call finds the
        /// sender dead, which resets the count.
        /// </summary>
        private int counter;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = commands[0];
            slowStr = commands[1];
        }

        public override bool Activate()
        {
            // skillParent.Sender decides the reset, while hero supplies the position and team
            // below.
            if (skillParent.Sender.State == EntityState.Dead)
            {
                counter = 0;
                return false;
            }
            counter++;
            if(counter > 2)
            {
                return false;
            }
            float dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            float percentage = CalcStr(slowStr);
            EntityBoost slowBost = new EntityBoost(percentage, false, BoostType.MSpeed, 1, hero, skillParent, "Tower of Madness");
            var pos = new Vector2(hero.Position.x, hero.Position.z);
            // A circle of radius 4 in the x-z plane. Each entity not on the hero's team is slowed,
            // then damaged.
            var entities = QuadTreeFinder.FindCircle(pos, 4);
            foreach (var e in entities)
            {
                if (e.EntityTeam == hero.EntityTeam)
                {
                    continue;
                }
                e.Controller.HandleEntityBoost(slowBost);
                e.Controller.HandleHit(dmg, hero, skillParent);
            }
            return true;
        }
    }
}
