/*
 * Surrounds the hero with a lasting effect and damages nearby enemy units once per second by a
 * share of the hero's own maximum life. PostInitialize creates the aura effect, which follows the
 * hero's position and visibility. OnEnableSkill starts the damage loop after one second, and the
 * loop then reschedules itself every second.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using QTree;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class ShroudOfLightning : ScriptableSkill
    {
        enum UsedFX
        {
            Buff = 0,
            Hit
        }
        float _skillRange = 3.5f;
        float _healthPercentage = 0.04f;
        public ShroudOfLightning()
            : base()
        {

        }

        public override void PostInitialize()
        {
            base.PostInitialize();
            Transform shroudFxT = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Buff], EffectManager.instance.trans, hero.Position, Quaternion.identity);
            shroudFxT.gameObject.AddComponent<PositionFollow>().target = hero.Trans;
            shroudFxT.gameObject.AddComponent<VisibilityFollow>().target = hero.MainRenderer;
        }
        void ShroudOfLightningAoE()
        {
            // While the hero is dead the pulse is skipped, but the loop keeps running, so damage
            // resumes once the hero is alive again.
            if (hero.IsAlive)
            {
                List<Entity> entities = QuadTreeFinder.FindCircle(new Vector2(hero.Position.x, hero.Position.z), _skillRange);
                for (int i = 0; i < entities.Count; ++i)
                {
                    if(entities[i].EntityTeam != hero.EntityTeam && entities[i].IsMover && entities[i].IsAlive && entities[i].IsTargetable)
                    {
                        // Damage is 4% of the hero's maximum life, not the target's: a 2000-life
                        // hero deals 80.
                        entities[i].Controller.HandleHit(hero.MaxLife * _healthPercentage, hero, skillParent);
                        Transform hitTran = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Hit], EffectManager.instance.trans, entities[i].Position, Quaternion.identity);
                        // The hit effect follows the target's torso.
                        hitTran.gameObject.AddComponent<PositionFollow>().target = entities[i].MainRendererComponent.TorsoTransform;
                    }
                }
            }
            skillParent.RunFunAfterTime(ShroudOfLightningAoE, 1);
        }

        public override void OnEnableSkill(Skill skill)
        {
            base.OnEnableSkill(skill);
            skillParent.RunFunAfterTime(ShroudOfLightningAoE, 1);
        }
    }
}
