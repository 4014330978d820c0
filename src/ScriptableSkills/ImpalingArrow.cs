/*
 * Skill script that fires an arrow toward a point. On the local player's screen it shows the
 * channeling bar for the bullet's send wait time and closes it when the bullet explodes. A hit on
 * an enemy non-minion deals AP-scaled damage. A mover is also slid 3 units along the level cast
 * direction over 0.2 s and stunned for 0.5 s plus the customization bonus.
 */
using System;
using UnityEngine;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Effects.Skills.ScriptableSkills;

namespace ScriptableSkills
{
    public class ImpalingArrow : ScriptableSkill, IMakesDamage
    {
        string dmgStr;
        Vector3 targetPos;
        Vector3 begin;
        float customDmgScale;
        float customStun;
        float customCooldown;

        #region IMakesDamage Impementation
        float IMakesDamage.Damage
        {
            get { return CalcFullDmg(); }
        }
        #endregion

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(0);
        }

        public override void PostInitialize()
        {
            base.PostInitialize();
            customDmgScale = CustomizationValue(0) + 1;
            customStun = CustomizationValue(1);
            customCooldown = CustomizationValue(2);
            skillParent.ChangeCoolDown(-customCooldown);
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            // Both points are kept for OnBulletHit, which derives the push direction from them.
            targetPos = end;
            begin = beg;

            if (SkillHeroIsLocal)
            {
                GUIManager.instance.GameLayout.ChannelingHUDItem.StartChanneling(this.skillParent.Bullet.sendWaitTime, skillParent.Icon);
            }
            return true;
        }

        public override void OnBulletHit(IEntityControllable victim)
        {
            base.OnBulletHit(victim);

            if (victim.EntityTeam != hero.EntityTeam && victim.EntityType != EType.Minion)
            {
                float dmg = CalcFullDmg();
                victim.Controller.HandleHit(dmg, hero, skillParent);

                Vector3 startToVictim = victim.Position - hero.Position;
                float dist = startToVictim.magnitude;

                // Setting the start height to the target's removes the vertical part of the
                // direction. From (0,2,0) to (4,0,3) the direction becomes (4,0,3), normalizes to
                // (0.8,0,0.6), and the 3-unit push moves the victim 2.4 and 1.8 units.
                begin.y = targetPos.y;
                Vector3 dir = targetPos - begin;


                if (victim.IsMover)
                {
                    victim.Controller.SlideToPosition(dir.normalized * 3.0f + victim.Position , 0.2f);
                    EntityBoost effect = new EntityBoost(1F, false, BoostType.Stunned, 0.5F + customStun, hero, this.skillParent, String.Empty);
                    victim.Controller.HandleEntityBoost(effect);
                }
            }
        }

        public override void OnBulletExplode(Vector3 pos)
        {
            base.OnBulletExplode(pos);

            if (SkillHeroIsLocal)
            {
                // Called with no icon, so it closes the bar whatever icon it shows.
                GUIManager.instance.GameLayout.ChannelingHUDItem.StopChanneling();
            }
        }

        private float CalcFullDmg()
        {
            return ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
        }
    }
}
