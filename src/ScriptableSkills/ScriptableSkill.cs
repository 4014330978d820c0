/*
 * Base class for the script behind one Skill. Initialize stores the parent skill, keeps its sender
 * as hero when that sender's entity type is Hero, and subscribes to the skill's bullet and
 * enable/disable events. The bullet handlers keep lastBullet pointing at the newest bullet: spawn
 * sets it, and explode or release clears it. Subclasses override the Activate overloads and event
 * hooks, and the base Activate overloads just return true. The helpers scale values by hero stats,
 * evaluate interpreter strings, look up boosts by name, and choose push directions or nearest
 * enemies, and most of them need Initialize to have run first.
 */
using UnityEngine;

namespace ScriptableSkills {
	public abstract class ScriptableSkill {
		protected Skill skillParent = null;
		/// <summary>
		/// Stays null when the sender is missing or is not a hero, and members that dereference
		/// hero without a check then throw NullReferenceException.
		/// </summary>
		protected IHeroControllable hero = null;
		protected BulletEffect lastBullet = null;

		protected ScriptableSkill() {
		}
		public virtual void Initialize(string[] commands, Skill skillParent) {
			this.skillParent = skillParent;
			if (skillParent.TrueSender != null) {
				if (skillParent.TrueSender.EntityType == Assets._Controllable.BasicEntity.EType.Hero) {
					hero = (IHeroControllable)skillParent.TrueSender;
				}
			}
			else {
				Debug.Log("True sender of skill is NULL! " + skillParent.name, skillParent);
			}
			// OnSkillDestroy removes only the three bullet handlers, so onEnable and onDisable
			// stay subscribed after it.
			skillParent.onCurrentBulletSpawn += OnBulletSpawn;
			skillParent.onCurrentBulletExplode += OnBulletExplode;
			skillParent.onCurrentBulletHit += OnBulletHit;
			skillParent.onEnable += OnEnableSkill;
			skillParent.onDisable += OnDisableSkill;
		}
		public virtual void PostInitialize() {
		}
		public virtual void OnEnableSkill(Skill skill) {
		}
		public virtual void OnDisableSkill(Skill skill) {
		}
		public virtual void OnSkillDestroy() {
			skillParent.onCurrentBulletSpawn -= OnBulletSpawn;
			skillParent.onCurrentBulletExplode -= OnBulletExplode;
			skillParent.onCurrentBulletHit -= OnBulletHit;
		}
		private float beginAutotargetStopTime;
		/// <summary>
		/// Пока вот этот снаряд не взорвется, никакого атака мувинга
		/// </summary>
		public virtual void BlockAutoTargetTillBulletExplode() {
			// Setting the move target to the current position stops the hero, and the recorded
			// time opens the 0.2 s window checked in OnStateChangeForAutoTargetBlock.
			hero.MoveTargetPosition = hero.Position;
			hero.IsAutoTargetEnabled = false;
			beginAutotargetStopTime = Time.time;
			// Removing before adding keeps at most one subscription, even when this is called for
			// several bullets in a row.
			hero.LocalEntity.onStateChanged -= OnStateChangeForAutoTargetBlock;
			hero.LocalEntity.onStateChanged += OnStateChangeForAutoTargetBlock;
			skillParent.onCurrentBulletExplode -= OnBulletExplodeEnableATarget;
			skillParent.onCurrentBulletExplode += OnBulletExplodeEnableATarget;
		}

		/// <summary>
		/// While lastBullet is in flight, a switch to Run, Attack or Cast is undone within 0.2 s of
		/// blocking, and after that it detonates the bullet. For example, blocking at t=10.0 and
		/// running at 10.15 puts the hero back to Stay, but running at 10.3 calls ForceExplode and
		/// clears lastBullet.
		/// </summary>
		void OnStateChangeForAutoTargetBlock(Assets._Controllable.BasicEntity.EntityState before, Assets._Controllable.BasicEntity.EntityState after, Assets._Controllable.BasicEntity.IEntityControllable entity) {
			if (lastBullet != null && !lastBullet.IsExploded) {
				if (after == Assets._Controllable.BasicEntity.EntityState.Run || after == Assets._Controllable.BasicEntity.EntityState.Attack || after == Assets._Controllable.BasicEntity.EntityState.Cast) {
					if (beginAutotargetStopTime + 0.2f > Time.time) {
						hero.AttackTarget = null;
						hero.ChangeOnlyTargetPosition(hero.Position);
						hero.State = Assets._Controllable.BasicEntity.EntityState.Stay;
						return;
					}
					lastBullet.ForceExplode();
					lastBullet = null;
				}
			}
		}

		/// <summary>
		/// Turns auto-targeting back on for any later explosion of the skill's current bullet,
		/// since this handler is never removed here.
		/// </summary>
		void OnBulletExplodeEnableATarget(Vector3 pos) {
			hero.IsAutoTargetEnabled = true;
		}

		/// <summary>
		/// Evaluates the expression with this skill's interpreter data, while the overload below
		/// uses another skill's data.
		/// </summary>
		public float CalcStr(string str) {
			float f = SkillManager.Interpreter.Calculate(str, skillParent.InterpreterData);
			return f;
		}
		public float CalcStr(string str, Skill skill) {
			float f = SkillManager.Interpreter.Calculate(str, skill.InterpreterData);
			return f;
		}


		public virtual bool Activate() {
			return true;
		}
		public virtual bool Activate(Vector3 pos) {
			return true;
		}
		public virtual bool Activate(Assets._Controllable.BasicEntity.IEntityControllable target) {
			return true;
		}
		public virtual bool Activate(Vector3 beg, Vector3 end) {
			return true;
		}
		public virtual bool Activate(Vector3[] points) {
			return true;
		}
		/// <summary>
		/// An override that skips the base call leaves lastBullet set after the explosion.
		/// </summary>
		public virtual void OnBulletExplode(Vector3 pos) {
			lastBullet = null;
		}
		public virtual void OnBulletHit(Assets._Controllable.BasicEntity.IEntityControllable target) {
		}

		public virtual void OnBulletSpawn(BulletEffect bullet) {
			lastBullet = bullet;
		}

		/// <summary>
		/// Returns the unit vector of victim.Position minus hero.Position turned 90° about Y in the
		/// direction whose end point, placed at the victim, is farther from targetPos, and ties go
		/// left. With the hero at (0,0,0), the victim at (0,0,1) and targetPos at (2,0,1), the
		/// right end has distance² 1 and the left end 9, so the result is (-1,0,0). A victim
		/// standing on the hero gives a zero vector.
		/// </summary>
		public Vector3 CalculatePushV(Vector3 targetPos, Assets._Controllable.BasicEntity.IEntityControllable victim) {
			var dirEnemyToCaster = victim.Position - hero.Position;
			var dRight = new Vector3(dirEnemyToCaster.z, dirEnemyToCaster.y, -dirEnemyToCaster.x);
			var dLeft = new Vector3(-dirEnemyToCaster.z, dirEnemyToCaster.y, dirEnemyToCaster.x);
			var victimRight = dRight + victim.Position;
			var victimLeft = dLeft + victim.Position;
			Vector3 d;
			if ((victimRight - targetPos).sqrMagnitude > (victimLeft - targetPos).sqrMagnitude) {
				d = dRight;
			}
			else {
				d = dLeft;
			}

			return d.normalized;
		}

		/// <summary>
		/// Adds factor times AbilityPower to val, with the skill's AbilityScale as the default
		/// factor: 50 with factor 0.6 and 100 AP gives 110.
		/// </summary>
		public float ScaleToAP(float val) {
			return ScaleToAP(val, skillParent.AbilityScale);
		}
		public float ScaleToAP(float val, float factor) {
			return val + factor * hero.AbilityPower;
		}
		/// <summary>
		/// Same as ScaleToAP, but scales by hero.Damage.
		/// </summary>
		public float ScaleToAD(float val) {
			return ScaleToAD(val, skillParent.AbilityScale);
		}
		public float ScaleToAD(float val, float factor) {
			return val + factor * hero.Damage;
		}

		/// <summary>
		/// The first boost whose Name contains the substring wins, and if none matches both outputs
		/// stay 0.
		/// </summary>
		public static void GetStackCountWithValue(string strContain, System.Collections.Generic.List<Assets._Controllable._EntityPreferences.EntityBoost> boosts, out int stackCount, out float value) {
			stackCount = 0;
			value = 0f;
			for (int i = 0; i < boosts.Count; i++) {
				if (boosts[i].Name.Contains(strContain)) {
					stackCount = boosts[i].stackCount;
					value = boosts[i].val;
					break;
				}
			}
		}
		public static int GetStackCount(string strContain, System.Collections.Generic.List<Assets._Controllable._EntityPreferences.EntityBoost> boosts) {
			int stackCount = 0;
			float value = 0;
			GetStackCountWithValue(strContain, boosts, out stackCount, out value);
			return stackCount;
		}
		public static bool IsBoostOnList(string strContain, System.Collections.Generic.List<Assets._Controllable._EntityPreferences.EntityBoost> boosts) {
			for (int i = 0; i < boosts.Count; i++) {
				if (boosts[i].Name.Contains(strContain)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Получить ближайшую позицию куда можно идти
		/// На GetNearest RaycastHit внутри очень сложный. Сначала пытается получить хоть какую-то позицию где можно ходить, а не стоять в стенке
		/// Даже, если надо перепрыгивать стену ему. Так что проверить затрату ресурсов очень сложно. Скорее всего все равно дешево.
		/// Короче, в очень редких случаях данный метод может дать сбой и нужно или его перепроверять иначе или использовать raycast
		/// </summary>
		public Vector3 GetClosestPossiblePos(Vector3 pos) {
			// Snaps to the nearest point on the active pathfinding graph, then takes its height
			// from HeightMap instead of the graph.
			pos = AstarPath.active.GetNearest(pos).clampedPosition;
			pos.y = HeightMap.GetHeight(pos);
			return pos;
		}

		public void ShowSkillMessage(string msg) {
			// Shows the message for 1.5 s, and only for the local player's own hero, but unlike
			// SkillHeroIsLocal it does not check hero for null.
			if (Singleton<Assets._Manager.PlayerManager>.instance.LocalHero != null && hero.Id == Singleton<Assets._Manager.PlayerManager>.instance.LocalHero.Id) {
				PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f, msg);
			}
		}
		public virtual void ReleaseBullet(BulletEffect bulletEffect) {
			// Only the current bullet clears the tracking, so releasing an older bullet keeps
			// lastBullet as it is.
			if (bulletEffect == lastBullet) {
				lastBullet = null;
			}
		}



		public bool SkillHeroIsLocal {
			get {
				if (Singleton<Assets._Manager.PlayerManager>.instance.LocalHero == null || hero == null) {
					return false;
				}
				return hero.Id == Singleton<Assets._Manager.PlayerManager>.instance.LocalHero.Id;
			}
		}
		public float CustomizationValue(int valueId) {
			return skillParent.GetCustomizationValue(valueId);
		}
		public void FindAndSetCustomizationForVFX(Transform trans) {
			// The transform must carry a VFXController, or vfx is null.
			var vfx = trans.GetComponent<VFXController>();
			vfx.SetCustomizationSettings(skillParent, hero);
		}
		public T GetScriptableSkill<T>(int id) where T : ScriptableSkill {
			// Throws InvalidCastException when the skill with that id has a script of another
			// type.
			return (T)hero.GetSkill(id).ScriptableSkill;
		}

		/// <summary>
		/// получить значение определенной константы увиде строки
		/// </summary>
		public string GetScriptableVal(int id) {
			return skillParent.GetScriptableValue(id);
		}
		/// <summary>
		/// получить значение определенной константы увиде строки
		/// </summary>
		public string GetScriptableVal(Assets._Common.SkillDescriptionStatisticType type) {
			return skillParent.GetScriptableValue(type);
		}
		/// <summary>
		/// может ли вражеский герой видеть цель. Проверяет есть ли глаза над целью
		/// </summary>
		public bool CanMoverBeTheTargetOfVFX(Assets._Controllable.BasicEntity.IMoverControllable mover) {
			// True when the mover is visible or the local hero is on the mover's team.
			return mover.IsVisible || (Singleton<Assets._Manager.PlayerManager>.instance.LocalHero != null && Singleton<Assets._Manager.PlayerManager>.instance.LocalHero.EntityTeam == mover.EntityTeam);
		}


		public BulletEffect LastBullet { get { return lastBullet; } }

		public Assets._Controllable.BasicEntity.Entity FindClosestEnemyInCircle(Vector2 pos, float range) {
			// Candidates come from the quadtree circle around pos, and only targetable entities
			// not on the hero's team count, so the method returns null when none pass.
			var localEnemies = QTree.QuadTreeFinder.FindCircle(pos, range);
			Assets._Controllable.BasicEntity.Entity nearestEnemy = null;
			// The start value is the largest float, so any enemy inside the circle beats it.
			// Distances are taken from the hero's position, not from pos.
			var minRange = float.MaxValue;
			foreach (var enemy in localEnemies) {
				if (enemy.IsTargetable && enemy.EntityTeam != hero.EntityTeam) {
					var sqrMag = (enemy.Position - hero.Position).sqrMagnitude;
					// The strict comparison keeps the first entity found when two are equally
					// close.
					if (sqrMag < minRange) {
						minRange = sqrMag;
						nearestEnemy = enemy;
					}
				}
			}
			return nearestEnemy;
		}
	}
}
