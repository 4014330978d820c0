/*
 * Activate records the cast time. OnBulletHit ignores hits on allies, on non-heroes, and any hit
 * within one second of the cast. A later hit on an enemy hero slows and damages every enemy within
 * radius 2 of it, the slow lasting 3 seconds. It then plays a wave effect there and forces the
 * bullet to explode.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
    public class WeakestLink : ScriptableSkill
    {
        private string dmgStr;
        private string slowStr;
        private float castTime;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = commands[0];
            slowStr = commands[1];
        }


        public override bool Activate(Vector3 pos)
        {
            castTime = Time.time;
            return true;
        }


        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            // For example, with a cast at 10.0 s, a hit at 10.8 s returns and a hit at 11.2 s goes
            // on.
            if(target.EntityTeam == hero.EntityTeam || target.EntityType != EType.Hero || castTime + 1f > Time.time)
            {
                return;
            }
            float firstDmg = CalcStr(dmgStr);
            firstDmg = ScaleToAP(firstDmg);
            float percentage = CalcStr(slowStr);
            EntityBoost slowBoost = new EntityBoost(percentage, false, BoostType.MSpeed, 3, hero, skillParent, "Weakest Link");
            var posF = new Vector2(target.Position.x, target.Position.z);
            var entities = QuadTreeFinder.FindCircle(posF, 2);
            foreach (var e in entities)
            {
                if (e.EntityTeam != hero.EntityTeam)
                {
                    e.Controller.HandleEntityBoost(slowBoost);
                    e.Controller.HandleHit(firstDmg, hero, skillParent);
                }
            }
            EffectManager.CreateFxEffect("TowerOfMadnessWaveFX").position = target.Position;
            // Forcing the explosion ends the bullet after its first qualifying hit.
            if (lastBullet != null && !lastBullet.IsExploded)
            {
                lastBullet.ForceExplode();
            }
        }
    }
}
