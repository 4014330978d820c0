/*
 * Casts a scream that silences and damages enemies around the hero and around every victim the
 * hero currently possesses. Initialize stores three command strings. Each Activate evaluates those
 * strings into a fresh silence boost and an AP-scaled damage value, then runs Scream once per
 * possessed victim and once for the hero. An enemy inside several of those circles is silenced and
 * hit once per circle.
 */
using Assets._Controllable._EntityPreferences;
using UnityEngine;
using System.Collections.Generic;

using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Controllable;
using QTree;

namespace ScriptableSkills
{
    public class BansheeScream : ScriptableSkill
    {
		string screamFx;
		string silenceTimeStr;
		string dmgStr;

		float dmg;
		EntityBoost silence;

		public BansheeScream()
		{
		}

		public override void Initialize(string[] commands, Skill skillParent)		
		{
            base.Initialize(commands, skillParent);
			// Command order is fixed: effect name, silence duration expression, damage expression.
			screamFx = commands[0];
            silenceTimeStr = commands[1];
            dmgStr = commands[2];
        }

		public override bool Activate()
		{
            // Rebuilt on every cast, so the duration expression is evaluated again each time.
            silence = new EntityBoost(1, false, BoostType.Silenced, CalcStr(silenceTimeStr), (Assets._Controllable.BasicEntity.IAttackerControllable)hero, skillParent);

            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);

            // A null list means the hero possesses no one, and only the hero screams.
            List<PossesionData> possessionList = Possesion.GetPossesionList(hero.Id);
            if (possessionList != null)
                foreach (PossesionData d in possessionList)
                {
                    Scream(d.victim);
                }

            Scream(hero);

            return true;
		}

		void Scream(IEntityControllable entitySender)
        {
            Transform fx = EffectManager.CreateFxEffect(screamFx);
            fx.position = entitySender.Position + new Vector3(0, 1, 0);

            List<Entity> entities = QuadTreeFinder.FindCircle(new Vector2(entitySender.Position.x, entitySender.Position.z), skillParent.ExplosionRange);
            foreach (Entity entity in entities)
            {
                if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam)
                {
                    entity.Controller.HandleEntityBoost(silence);
                    entity.Controller.HandleHit(dmg, hero, skillParent);
                }
            }
        }
	}
}
