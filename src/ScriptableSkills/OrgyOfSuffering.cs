/*
 * Runs a channelled aura that costs the hero its own health. Activate works out the AP-scaled
 * damage and the health cost. OnBulletSpawn sets stance 2, or 3 if stance 1 is already active, and
 * starts OrgyLeech. Every second, OrgyLeech damages the hero through negative support and hits
 * each enemy hero in ExplosionRange, until a stop condition forces the bullet to explode.
 * OnBulletExplode then drops the stance back to 1 or 0.
 */
using System.Collections.Generic;
using Assets._Common;
using Assets._Effects.Skills.ScriptableSkills;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using Entity = Assets._Controllable.BasicEntity.Entity;
using StatType = Assets._Common.SkillDescriptionStatisticType;

namespace ScriptableSkills
{
	public class OrgyOfSuffering : ScriptableSkill
	{
		string dmgStr;
		string hpCostStr;

		float dmg;
		float hpCost;

		float customDmg;
		float customSelfDmg;
		float customRadius;

		public override void Initialize (string[] commands, Skill skillParent)
		{
			base.Initialize (commands, skillParent);

			dmgStr = GetScriptableVal (StatType.Damage);
			hpCostStr = GetScriptableVal (StatType.HPCostPerSecond);

			((Hero)hero.LocalEntity).onStanceChange += OnStanceChange;
		}

		public override void PostInitialize()
		{
			customDmg = CustomizationValue (0) + 1f;
			// Both values are multipliers. A customization value of 0 leaves the damage or the
			// cost unchanged.
			customSelfDmg = CustomizationValue (1) + 1f;
			customRadius = CustomizationValue (2);

			skillParent.ExplosionRange += customRadius;
		}

		public override bool Activate()
		{	
			dmg = CalcStr (dmgStr);
			dmg = ScaleToAP (dmg);
			// The health cost is not scaled by AP.
			hpCost = CalcStr (hpCostStr);

			dmg *= customDmg;
			hpCost *= customSelfDmg;

			return true;
		}

		public override void OnBulletSpawn (BulletEffect bullet)
		{
			base.OnBulletSpawn (bullet);

			if (hero.Stance == 0)
			{
				hero.Stance = 2;
			}
			else if(hero.Stance == 1)
			{
				hero.Stance = 3;
			}

			OrgyLeech ();
		}

		public void OrgyLeech()
		{
			if (hero.IsSilenced || hero.IsWorldBaned || !hero.IsVisible || lastBullet == null)
			{
				if (lastBullet)
				{
					lastBullet.ForceExplode();
				}
				
				return;
			}

			// Self-damage comes as negative support. With a cost of 20 and a self-damage
			// multiplier of 1.5, the hero loses 30 per tick.
			hero.Controller.HandleSupport(-hpCost, hero, skillParent);

			List<Entity> lst = QTree.QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.ExplosionRange);
			foreach(Entity el in lst)
			{
                if (el.IsTargetable && el.IsMover && el.EntityTeam != hero.EntityTeam && el.EntityType == EType.Hero)
				{
					el.Controller.HandleHit(dmg, hero, skillParent);
				}
			}

			// Runs again in 1 s. It stops only when the check above explodes the bullet.
			skillParent.RunFunAfterTime (OrgyLeech, 1);
		}
	

		public override void OnBulletExplode (Vector3 pos)
		{
			base.OnBulletExplode (pos);

			// Keeps the other channel's marker: 1 or 3 becomes 1, and anything else becomes 0.
			if (hero.Stance == 1 || hero.Stance == 3)
			{
				hero.Stance = 1;
			}
			else
			{
				hero.Stance = 0;
			}
		}

		void OnStanceChange(IHeroControllable sender, int before, int after)
		{
			// The aura sound stops when stance 2 ends other than by moving to 3, or whenever the
			// stance returns to 0. It starts on entering 2.
			if ((before == 2 && after != 3) || after == 0)
				SuccubSkillSupport.StopAuraSound(this.hero, this.skillParent);
			if(after == 2)
				SuccubSkillSupport.PlayAuraSound(this.hero, this.skillParent);
		}
	}
}
