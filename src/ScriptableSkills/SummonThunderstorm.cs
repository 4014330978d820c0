/*
 * A ground-targeted storm. Activate fixes the AP-scaled damage and the blind duration for this
 * cast. Each bullet hit then deals a quarter of that damage to a targetable entity and blinds it
 * unless the entity is a building.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Client;

namespace ScriptableSkills
{
    public class SummonThunderstorm : ScriptableSkill
    {
        private string dmgStr;
        private float dmg;
        private EntityBoost blind;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
            // A single blind object is reused; its duration starts at 0 and is set on each cast.
            blind = new EntityBoost(1f, false, BoostType.Blind, 0f, hero, skillParent);
        }

        public override bool Activate(Vector3 pos)
        {
            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            // The blind lasts as long as the skill's WorkTime.
            blind.activeTime = skillParent.WorkTime;

            BlockAutoTargetTillBulletExplode();

            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            
            // Untargetable entities get neither the damage nor the blind.
            if (!target.IsTargetable)
                return;
            
            // Each hit deals 25% of the damage, so 200 scaled damage gives 50 per hit.
            target.Controller.HandleHit(dmg * 0.25f, hero, skillParent);

            if (!target.IsBuilding)
            {
                target.Controller.HandleEntityBoost(blind);
            }
        }
    }
}
