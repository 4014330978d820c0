/*
 * Reflects half of incoming damage back to enemy attackers, at most once per second, and shows a
 * thorns effect on the hero. ThornsOnHit is hooked to the hero's hit event in Initialize.
 * PostInitialize creates the lasting effect, and OnSkillDestroy unhooks the handler and destroys
 * the effect.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace ScriptableSkills
{
    public class ThornsSkill : ScriptableSkill
    {
        enum UsedFX
        {
            THORNS,
            Hit,
        }
        float _thornsRatio = 0.5f;
        float lastMirriorHit;
        Transform thornsTrans;

        public ThornsSkill()
            : base()
        {

        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            hero.Controller.onHandleHit += ThornsOnHit;

        }

        void ThornsOnHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            // Allies and untargetable attackers are skipped.
            if (attacker.IsTargetable && attacker.EntityTeam != hero.EntityTeam)
            {
                // The comparison is strict: after a reflection at 10.0, the next needs a time past
                // 11.0.
                if (lastMirriorHit + 1 < Time.time)
                {
                    // Damage first runs through the hero's CalculateHit and is then halved: a
                    // calculated 80 reflects 40.
                    float calculatedDmg = hero.CalculateHit(dmg, attacker, skill);
                    lastMirriorHit = Time.time;
                    attacker.Controller.HandleHit(calculatedDmg * _thornsRatio, hero, skillParent);
                    Transform feedbackEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Hit], EffectManager.instance.trans, attacker.Position, Quaternion.identity);
                    feedbackEffect.gameObject.AddComponent<PositionFollow>().target = attacker.Trans;
                }
            }
        }

        public override void PostInitialize()
        {
            thornsTrans = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.THORNS], EffectManager.instance.trans, hero.Position, Quaternion.identity);
            thornsTrans.gameObject.AddComponent<VisibilityFollow>().target = hero.MainRenderer;
            // The effect follows the hero's torso and matches the hero's visibility.
            thornsTrans.gameObject.AddComponent<PositionFollow>().target = hero.LocalEntity.MainRendererComponent.TorsoTransform;
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();
            hero.Controller.onHandleHit -= ThornsOnHit;
            if (thornsTrans != null)
                GameObject.Destroy(thornsTrans.gameObject);
        }
    }
}
