/*
 * Runs a channelled life drain. Activate fixes the drain per tick, the hero's self-slow and the
 * mana cost, and prepares the victim table. OnBulletSpawn marks the stance and starts Leech. Every
 * second, Leech charges mana, slows the hero, damages each enemy hero in ExplosionRange and heals
 * the hero by a share of the damage dealt. It keeps one lightning line and one marker per victim,
 * shown only while that victim is in range. The loop ends by force-exploding the bullet, which
 * OnBulletExplode answers by restoring the stance and releasing the visuals. Death also forces the
 * explosion.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Common;
using Assets._Effects.Skills.ScriptableSkills;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using Mover = Assets._Controllable.BasicEntity.Mover;
using Entity = Assets._Controllable.BasicEntity.Entity;
using StatType = Assets._Common.SkillDescriptionStatisticType;

namespace ScriptableSkills
{
	public class LifeForceLeech : ScriptableSkill
	{
		string lifeLeechStr;
		string manaCostPerTimeStr;

		float lifeLeech;
		float manaCostPerTime;

		EntityBoost slow;

		/// <summary>
		/// Holds one victim's visuals. acceptTime is the tick time at which the victim was last
		/// found in range.
		/// </summary>
		public class LeechData
		{
			public Lightning lightning;
			public Transform targetEffect;

			public float acceptTime;
		}

		/// <summary>
		/// Keyed by entity Id. It is created in Activate and set back to null in OnBulletExplode.
		/// </summary>
		Hashtable leeches;

		float customDmg;
		float customHeal;
		float customSlow;

		float baseHeal;
		float baseSlow;

		enum UsedFX { ConnLine = 0, Target = 1 }

		public override void Initialize (string[] commands, Skill skillParent)
		{
			base.Initialize (commands, skillParent);

			lifeLeechStr = GetScriptableVal (StatType.Damage);
			manaCostPerTimeStr = GetScriptableVal (StatType.ManaCostPerSecond);

			// The heal and slow factors are evaluated once here. Damage and mana cost are
			// re-evaluated on every Activate.
			baseHeal = CalcStr (GetScriptableVal (StatType.Heal));
			baseSlow = CalcStr (GetScriptableVal (StatType.Slow));

			slow = new EntityBoost(0f, true, BoostType.MSpeed, 1f, hero, skillParent);

			// Subscribed once. The cast requires the local entity to be a Hero.
			hero.LocalEntity.onStateChanged += OnStateChange;
			((Hero)hero.LocalEntity).onStanceChange += OnStanceChange;
		}

		public override void PostInitialize()
		{
			customDmg = CustomizationValue (0) + 1f;
			customHeal = CustomizationValue (1);
			customSlow = CustomizationValue (2);
		}

		public override bool Activate()
		{
			lifeLeech = CalcStr (lifeLeechStr);
			lifeLeech = ScaleToAP (lifeLeech);

			lifeLeech *= customDmg;

			// The slow is applied to the hero itself. A base slow of 0.2 plus a custom slow of 0.1
			// on a base speed of 5 gives -1.5.
			slow.val = -(baseSlow + customSlow) * hero.MoveSpeedBaseValue;
			manaCostPerTime = CalcStr (manaCostPerTimeStr);

			// A non-empty table left from a previous cast is kept and an error is logged.
			// Otherwise a fresh table is made.
			if (leeches != null && leeches.Count > 0)
			{
				Debug.LogError("Trying to make new leeches without clearing old!");
			}
			else
			{
				leeches = new Hashtable();
			}

			return true;
		}

		public override void OnBulletSpawn (BulletEffect bullet)
		{
			base.OnBulletSpawn (bullet);

			// Stance 1 marks this channel. Alongside OrgyOfSuffering, which uses 2, a value of 3
			// marks both channels running.
			if (hero.Stance == 0)
			{
				hero.Stance = 1;
			}
			else if (hero.Stance == 2)
			{
				hero.Stance = 3;
			}

			Leech ();
		}

		public void Leech()
		{
			// On any stop condition the bullet is exploded and the method returns without
			// rescheduling, which ends the loop.
			if (hero.IsSilenced || hero.IsWorldBaned || !hero.IsVisible || lastBullet == null
			    || hero.Mana < manaCostPerTime)
			{
				if (lastBullet)
				{
					lastBullet.ForceExplode();
				}

				return;
			}

			((IHeroControllable)hero.Controller.Entity).LostMana += manaCostPerTime;

			hero.Controller.HandleEntityBoost(slow);

			float t = Time.time;
			List<Entity> lst = QTree.QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.ExplosionRange);
			foreach(Entity el in lst)
			{
                if (el.IsTargetable && el.IsMover && el.EntityTeam != hero.EntityTeam && el.EntityType == EType.Hero)
				{
					// The heal is based on CalculateHit, worked out before HandleHit is applied. A
					// result of 50 with a factor of 0.3 heals 15.
					float dmg = el.CalculateHit(lifeLeech, hero, skillParent);
					hero.Controller.HandleSupport(dmg * (baseHeal + customHeal), hero, skillParent);
					el.Controller.HandleHit(lifeLeech, hero, skillParent);

					LeechData ld = null;
					if (leeches.ContainsKey(el.Id))
					{
						ld = (LeechData)leeches[el.Id];
					}
					else
					{
						ld = new LeechData();

						ld.lightning = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.ConnLine],
						                                           hero.LocalEntity.MainRendererComponent.specialOffsetTransform,
						                                           hero.Position,
						                                           Quaternion.identity,
						                                           -1).GetComponentInChildren<Lightning>();

						ld.lightning.SetTarget(el.HitTargetTransform);

						// Reparented and zeroed so the line starts from the hero's special offset
						// point.
						ld.lightning.transform.parent = hero.LocalEntity.MainRendererComponent.specialOffsetTransform;

						ld.lightning.transform.localPosition = Vector3.zero;

						ld.targetEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Target],
						                                           Singleton<EffectManager>.instance.trans,
						                                           el.Position,
						                                           Quaternion.identity,
						                                           -1);

						PositionFollow pf = ld.targetEffect.gameObject.GetComponent<PositionFollow>() ?? ld.targetEffect.gameObject.AddComponent<PositionFollow>();
						pf.target = el.Trans;

						leeches[el.Id] = ld;
					}

					// Every victim found in this tick gets the same t, which the next loop uses to
					// sort them.
					ld.acceptTime = t;
				}
			}

			foreach (LeechData ld in leeches.Values)
			{
				// Victims not refreshed this tick have their visuals hidden but kept, and the
				// visuals reappear if the victim comes back into range.
				if (ld.acceptTime < t)
				{
					ld.lightning.gameObject.SetActive(false);
					ld.targetEffect.gameObject.SetActive(false);
				}
				else
				{
					ld.lightning.gameObject.SetActive(true);
					ld.targetEffect.gameObject.SetActive(true);
				}
			}

			// Runs again in 1 s. The stop conditions above end the chain.
			skillParent.RunFunAfterTime (Leech, 1);
		}

		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode (pos);

			// Keeps the other channel's marker: 2 or 3 becomes 2, and anything else becomes 0.
			if (hero.Stance == 2 || hero.Stance == 3)
			{
				hero.Stance = 2;
			}
			else
			{
				hero.Stance = 0;
			}

			if (leeches != null)
			{
				foreach (LeechData ld in leeches.Values)
				{
					if (ld.lightning != null)
					{
						ld.lightning.Release();
						ld.lightning = null;
					}

					if (ld.targetEffect != null)
					{
						UnityEngine.Object.Destroy(ld.targetEffect.gameObject);
						ld.targetEffect = null;
					}
				}

				// Cleared so that the next Activate builds a new table.
				leeches = null;
			}
		}

		void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
		{
			if (after == EntityState.Dead && lastBullet != null && !lastBullet.IsExploded)
			{
				lastBullet.ForceExplode();
			}
		}

        void OnStanceChange(IHeroControllable sender, int before, int after)
		{
			// The aura sound stops when stance 1 ends other than by moving to 3, or whenever the
			// stance returns to 0. It starts on entering 1.
			if ((before == 1 && after != 3) || after == 0)
				SuccubSkillSupport.StopAuraSound(this.hero, this.skillParent);

			if(after == 1)
				SuccubSkillSupport.PlayAuraSound(this.hero, this.skillParent);
		}
	}
}
