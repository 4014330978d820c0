/*
 * Skill script for a spawned thorns patch. Its bullet may hit a targetable enemy mover that is not
 * a building and has no Thorns victim stack. Then it snares the target, marks it, deals AP-scaled
 * damage and places an entangle effect for the snare's duration. Damage and snare time are
 * computed on Activate; the customization fields are filled by PathOfThorns.
 */
using System;
using UnityEngine;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;

namespace ScriptableSkills
{
    public class PathOfThornsBind : ScriptableSkill
    {
        private enum UsedFx
        {
            ENTANGLE
        }

        private string dmgStr;
        private string rootTimeStr;
        private float dmg;
        
        private EntityBoost thornsVictimBoost;
        private EntityBoost root;
        private float rootTime;
        private float startTime;

        public float customDmgScale;
        public float customRoot;

        public override void Initialize(String[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(0);
            rootTimeStr = GetScriptableVal(1);

            skillParent.Sender.IsTargetable = false;
            // A 3.5 s marker boost with no gameplay type. While a target holds it, further hits
            // from any patch are ignored, because the check goes by this boost's name.
            thornsVictimBoost = new EntityBoost(1f, false, BoostType.None, 3.5f, hero, skillParent, "Thorns victim", -1, 1);
            root = new EntityBoost(1f, false, BoostType.Snare, 0F, skillParent.TrueSender, skillParent, "Thorns root", this.skillParent.GetHashCode() + 13, 1);
        }

        public override bool Activate()
        {
            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            rootTime = CalcStr(rootTimeStr);
            startTime = Time.time;
            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (target.IsBuilding)
                return;

            if (target.IsTargetable && target.IsMover && target.EntityTeam != hero.EntityTeam && ScriptableSkill.GetStackCount(thornsVictimBoost.name, target.NonEffectBoosts) < 1)
            {
                // The shared root boost is rewritten per hit: a root time of 1.5 with customRoot
                // 0.5 gives 2 s, and the effect below lives the same 2 s.
                root.activeTime = rootTime + customRoot;

                target.Controller.HandleEntityBoost(root);

                target.Controller.HandleEntityBoost(thornsVictimBoost);

                target.Controller.HandleHit(dmg * customDmgScale, hero, skillParent);

                Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, target.Position, target.Rotation);
                Autodestroy dest = t.GetComponent<Autodestroy>() ?? t.gameObject.AddComponent<Autodestroy>();
                dest.liveTime = root.activeTime;
            }
        }
    }
}
