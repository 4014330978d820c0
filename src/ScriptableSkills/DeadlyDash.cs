/*
 * Dashes the hero to the edge of a target and stuns non-building targets for 2 seconds. It then
 * runs a four-hit stab combo at 0.5-second intervals, which breaks off if the hero is stunned,
 * silenced or changes attack target. Independently, every fifth released auto-attack grants a
 * brief attack boost.
 */
using UnityEngine;
using QTree;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
	public class DeadlyDash : ScriptableSkill
	{
		string 					stabFX = "Stab";
		string 					powerStabFX = "Power_Stab";

		string 					dmgStr;
		string 					dmgBoostStr;

		int 					ultiCounter;
		float					dmg;

		IEntityControllable target;
		int attackCounter;

		public DeadlyDash() {}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);

			dmgStr 	    = commands[0];
			dmgBoostStr = commands[1];
			((Hero)hero.LocalEntity).OnAutoAttackRelease 	+= OnAutoAttack;
		}
		
		public void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target)
		{
			attackCounter++;
			// The counter cycles from 0 to 4. From 4, the fifth attack wraps it to 0 and triggers
			// the boost.
			attackCounter %= 5;
			if (attackCounter == 0) {
				float boostVal = CalcStr(dmgBoostStr);			
				EntityBoost boost = new EntityBoost(boostVal, true, BoostType.Attack, 0.1f, hero, skillParent);
				hero.Controller.HandleEntityBoost(boost);
			}
		}

		public override bool Activate(IEntityControllable target)
		{
			Vector3 offset = target.Position - hero.Position;
			// Shortens the move by both radii so the hero stops touching the target instead of
			// inside it.
			offset = offset.normalized * ((target.Position - hero.Position).magnitude - target.Radius - hero.Radius);
			
			// Slide time grows with squared distance: a target 5 away with Range 10 gives 0.9 × 25
			// / 100 = 0.225 seconds.
			float slideTime = 0.9f * (target.Position - hero.Position).sqrMagnitude / skillParent.Range / skillParent.Range;
			hero.Controller.SlideToPosition(hero.Position + offset, slideTime);
			this.target = target;
			skillParent.RunFunAfterTime(BeginCombo, slideTime);
			return true;
		}

		void BeginCombo()
		{
			if (hero.IsStunned || hero.IsSilenced) {
				return;
			}
			ultiCounter = 0;
			dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg, 0.15f);
			if (!target.IsBuilding) {
				EntityBoost stun = new EntityBoost(1, false, BoostType.Stunned, 2f, hero, skillParent);
				target.Controller.HandleEntityBoost(stun);
			} 
			HitTarget();
		}

		void HitTarget()
		{			
			if (hero.IsStunned || hero.IsSilenced || hero.AttackTarget == null || hero.AttackTarget.Id != target.Id) {
				return;
			}
			ultiCounter++;
			// On the fourth hit against a mover, a bleeding target takes double damage with the
			// power-stab effect. A non-bleeding mover gets no effect or animation on that hit.
			if (ultiCounter == 4 && target.IsMover) {
				if (((IMoverControllable)target).IsBleeding) {
					EffectManager.CreateFxEffect(powerStabFX, Singleton<EffectManager>.instance.trans, target.ShootStartPosition, Quaternion.identity);
					hero.SetTemporaryAnimationState(200000, 1, 0.5f);
					dmg *= 2;
				} 
			} else {
				EffectManager.CreateFxEffect(stabFX, Singleton<EffectManager>.instance.trans, target.ShootStartPosition, Quaternion.identity);
				hero.SetTemporaryAnimationState(100000, 1, 0.5f);
			}
			Vector3 offset = target.Position - hero.Position;
			float distance = (target.Position - hero.Position).magnitude;
			// The hero closes in only if the target has moved out of attack range.
			if (distance > hero.AttackRange + target.Radius + hero.Radius) {
				offset = offset.normalized * (distance - target.Radius);
				hero.Controller.SlideToPosition(hero.Position + offset, 0.1f);
			}
			
			target.Controller.HandleHit(dmg, hero, skillParent, false);

			if (ultiCounter < 4) {
				skillParent.RunFunAfterTime(HitTarget, 0.5f);
			}
		}
	}
}
