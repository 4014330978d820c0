/*
 * When activated, this skill strikes every targetable enemy hero in explosion range that carries
 * an EntityShift mark, removes the mark and attaches a clone effect that follows the victim. Each
 * clone hits once per second for about WorkTime seconds and can heal the caster. Initialize reads
 * the damage string, and PostInitialize sets the customization values and the hit sound. Activate
 * depends on both having run.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
	public class AfterImage : ScriptableSkill
	{
		private string dmgStr;
		private float dmg;
		private EntityBoost stun;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr =  GetScriptableVal(SkillDescriptionStatisticType.Damage);
            stun = new EntityBoost(1, false, BoostType.Stunned, 0, hero, skillParent);
        }

	    private float customDmg;
	    private float customHeal;
	    private float customCooldown;

	    public override void PostInitialize()
	    {
	        // Slot 0 becomes a damage multiplier, so a customization of 0.2 scales hits by 1.2;
	        // slot 1 is the share of clone damage returned as healing, and slot 2 adjusts the
	        // cooldown.
	        customDmg = CustomizationValue(0) + 1f;
	        customHeal = CustomizationValue(1);
	        customCooldown = CustomizationValue(2);
          
            skillParent.ChangeCoolDown(customCooldown);
	        audioHit = skillParent.GetAudioEvent(SkillAudioEventCode.CiriAfterImageHit);
	    }

		private bool hadCiriCustomEffect;

		public override bool Activate()
		{
			// The bonus is recomputed from the stored damage string on each activation, and the
			// opening hit adds it to the hero's base damage.
			dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;
			var reichables = QuadTreeFinder.FindRect(hero.QuadTreePosition, skillParent.ExplosionRange);

            foreach(var entity in reichables)
            {
                if(entity.IsTargetable && entity.EntityTeam != hero.EntityTeam && entity.IsHero && CanBeTargetOfAfterImage(entity))
                {
                    entity.Controller.HandleHit(hero.Damage + dmg, hero, skillParent, false);

                    ((EntityShift)hero.GetSkill(0).ScriptableSkill).Unmark(entity);
                    CreateClone(entity);
                }
            }

            hadCiriCustomEffect = false;
		    return true;
		}

        public class CloneData
        {
            public Entity victim;
            public int hits;
            public bool playSound;
        }

	    private AudioEvent audioHit;

        private enum UsedFX
        {
            Clone
        };

        private void CreateClone(Entity victim)
        {
            CloneData data = new CloneData();
            data.victim = victim;
            data.hits = 0;
            data.playSound = true;
            skillParent.RunFunAfterTime(HitVictimWithClone, 1f, data);

            Transform fxInstance = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, victim.Position, Quaternion.identity, -1);
            var positionFollow = fxInstance.GetOrAddComponent<PositionFollow>();
            positionFollow.target = victim.Trans;
            var autodestroyComponent = fxInstance.GetOrAddComponent<Autodestroy>();
            autodestroyComponent.liveTime = skillParent.WorkTime;
        }

        private void HitVictimWithClone(object obj)
        {
            CloneData data = (CloneData)obj;
            data.hits++;

            if (data.victim.IsTargetable)
            {
                if (customHeal != 0f)
                {
                    // The heal is customHeal times the damage CalculateHit reports for the
                    // unscaled one-third hit.
                    float realDmg = data.victim.CalculateHit(hero.Damage * 0.33f, hero, skillParent);
                    hero.Controller.HandleSupport(customHeal*realDmg, hero, skillParent);
                }

                data.victim.Controller.HandleHit(hero.Damage * 0.33f * customDmg, hero, skillParent, false);

                if (data.playSound && audioHit != null)
                {
                    AudioManager.instance.PlaySpecialEvent(hero, audioHit, data.victim.Position, float.PositiveInfinity);
                }
            }

            // The counter rises even while the victim is untargetable, so those ticks are used up;
            // a WorkTime of 3.5 gives 3 ticks, one second apart.
            if (data.hits < (int) skillParent.WorkTime)
            {
                skillParent.RunFunAfterTime(HitVictimWithClone, 1f, data);
            }
        }

        public static bool CanBeTargetOfAfterImage(IEntityControllable entity)
        {
            return EntityShift.HasMark(entity);
        }
	}
}
