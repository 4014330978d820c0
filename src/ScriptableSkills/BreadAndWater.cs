/*
 * Four item skills share this file. Bread and Water each give the hero a regen boost sized from
 * maximum life or mana when activated, and drop it at the first hit above 1 damage. Conflagration
 * damages enemies around the skill object three times, one second apart. FlareSkill places a
 * short-lived marker where its bullet explodes, and only for the local team. Each boost is built
 * once in Initialize, and only its value is set on each activation.
 */
using Assets._Manager;
using UnityEngine;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class Bread : ScriptableSkill
    {
        EntityBoost boost;
        public Bread()
            : base()
        {
        }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // The boost starts at 0 and Activate sets its value, so the hero's maximum life is
            // read at cast time.
            boost = new EntityBoost(0, true, BoostType.LifeRegen, skillParent.WorkTime, hero, skillParent, "Bread", skillParent.NameHashCode + 10);
        }
        public override bool Activate()
        {
            // 3% of maximum life: 500 max life gives 15.
            boost.val = 0.03f * hero.MaxLife;
            hero.Controller.HandleEntityBoost(boost);
            hero.Controller.onHandleHit += OnHandleHit;
            return true;
        }
        /// <summary>
        /// Any hit above 1 damage ends the regen early and unhooks this handler, so it acts at most
        /// once per activation.
        /// </summary>
        void OnHandleHit(float dmg, Assets._Controllable.BasicEntity.IAttackerControllable attacker, Skill skill)
        {
            if (dmg > 1)
            {
                hero.Controller.HandleRemoveEntityBoost(boost);
                hero.Controller.onHandleHit -= OnHandleHit;
            }

        }
    }

    public class Water : ScriptableSkill
    {
        EntityBoost boost;
        public Water()
            : base()
        {
        }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            boost = new EntityBoost(0, true, BoostType.ManaRegen, skillParent.WorkTime, hero, skillParent, "Water", skillParent.NameHashCode + 10);
        }
        public override bool Activate()
        {
            // 5% of maximum mana: 400 max mana gives 20.
            boost.val = 0.05f * hero.MaxMana;
            hero.Controller.HandleEntityBoost(boost);
            hero.Controller.onHandleHit += OnHandleHit;
            return true;
        }
        void OnHandleHit(float dmg, Assets._Controllable.BasicEntity.IAttackerControllable attacker, Skill skill)
        {
            if (dmg > 1)
            {
                hero.Controller.HandleRemoveEntityBoost(boost);
                hero.Controller.onHandleHit -= OnHandleHit;
            }

        }
    }

    public class Conflagration : ScriptableSkill
    {
        int counter = 0;
        public Conflagration()
            : base()
        {
        }

        public override bool Activate()
        {
            // Resetting the counter gives each activation a full set of three pulses.
            counter = 0;
            Conflagrate();
            return true;
        }
        void Conflagrate()
        {
            counter++;
            var entities = QTree.QuadTreeFinder.FindCircle(new Vector2(skillParent.transform.position.x, skillParent.transform.position.z), skillParent.ExplosionRange);
            foreach (Assets._Controllable.BasicEntity.Entity e in entities)
            {

                if (e.EntityTeam != hero.EntityTeam && e.IsTargetable && e.State != Assets._Controllable.BasicEntity.EntityState.Dead)
                {
                    // Damage is 3% of each target's own maximum life, so a 1000-life target takes
                    // 30 per pulse.
                    e.Controller.HandleHit(e.MaxLife * 0.03f, hero, skillParent);
                }
            }
            // The counter reaches 1, then 2, then 3. The first two pulses schedule another and the
            // third ends the chain.
            if (counter < 3)
            {
                skillParent.RunFunAfterTime(Conflagrate, 1);
            }
        }
    }

    public class FlareSkill : ScriptableSkill
    {
        public FlareSkill()
            : base()
        {
        }
        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);
            // The marker is made only on clients whose local hero is on this hero's team.
            if (hero.EntityTeam == PlayerManager.instance.LocalHeroTeam)
            {
				GameObject obj = new GameObject("Flare");
                // The marker is raised 2 units above the terrain height at the blast point and
                // destroyed after 4 seconds.
                pos.y = HeightMap.GetHeight(pos) + 2f;
                obj.transform.position = pos;
                GameObject.Destroy(obj,4);
            }
        }
    }
}
