/*
 * Runs a channelled stance skill. Activate roots, disarms and armours the hero and lowers its
 * chance to be seen for WorkTime, slows every other hero, sets Stance to 1 and starts
 * UpdateTargeting, which reschedules itself every 0.1 seconds. While the stance lasts, the attack
 * target is kept on a living enemy hero picked by cycling through enemies with
 * lastEnemyTargetTabId as the cursor. For the local hero it also steers the camera, blocks clicks
 * and drives the WorldBreakEffect. When the time runs out or the hero dies, Stance returns to 0,
 * and OnStanceChange calls FinishSkill to restore the camera and hide the effects.
 */
using System.Collections;using System.Collections.Generic;using Assets._Controllable;using Assets._Controllable.BasicEntity;using Assets._Controllable._EntityPreferences;using _GUI._Daikon;using Assets._Manager;using Assets.game;
using UnityEngine;
namespace ScriptableSkills
{
	public class WorldBreak : ScriptableSkill
	{
        /// <summary>
        /// These integers index skillParent.FXEffects; UpdateVisualTargeting's FXEffects[0] is the
        /// same slot as WorldBreakEffect.
        /// </summary>
        enum UsedFX
        {
            WorldBreakEffect,
            Teleport,
            VisibleTargetIndicator,
        }

		EntityBoost snareBoost;
		EntityBoost vBoost;
		EntityBoost disarmBoost;
		EntityBoost slow;
		EntityBoost armor;
		EntityBoost resist;
		float activeEndTime;
        float customDmgBoost;
        float customUptime;
        float customCooldown;
		WorldBreakEffect worldBreakEffect;
        PositionFollow visibleTargetIndicator;

        /// <summary>
        /// Cursor into enemies, shared by FindClosestTarget's cycling, Activate's sync with an
        /// existing target and OnAttackTargetChanged's override.
        /// </summary>
        int lastEnemyTargetTabId;
        /// <summary>
        /// Snapshot of enemy-team heroes, built in PostInitialize and rebuilt in Activate if it is
        /// empty.
        /// </summary>
        List<IEntityControllable> enemies;


        /// <summary>
        /// Camera toggle state saved at a local cast and written back in FinishSkill.
        /// </summary>
        bool camWasFreeMode = false;

		public WorldBreak ()
		{
		}

		public override void Initialize (string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			snareBoost= new EntityBoost(1f,true,BoostType.Snare,0f, hero, skillParent);
			disarmBoost= new EntityBoost(1f,true,BoostType.Disarm,0f, hero, skillParent);
			vBoost= new EntityBoost(-1000f, true, BoostType.ChanceToBeSeen, 0f, hero, skillParent);

			// Its value is filled in per hero inside Activate from that hero's base move speed.
			slow = new EntityBoost(0f,false,BoostType.MSpeed,0f, hero, skillParent, "OtherWorldSlow", skillParent.NameHashCode+10);
			armor = new EntityBoost(1f,true,BoostType.Armor,0f, hero, skillParent);
			resist = new EntityBoost(1f,true,BoostType.MagicResist,0f, hero, skillParent);

            ((Hero)hero.LocalEntity).onStanceChange += OnStanceChange;
            ((Hero)hero.LocalEntity).onAttackTargetChanged += OnAttackTargetChanged;

            enemies = new List<IEntityControllable>();

        }

        public override void PostInitialize()
        {
            customDmgBoost = CustomizationValue(0);
            customUptime = CustomizationValue(1);
            customCooldown = CustomizationValue(2);

            // Customization slot 1 lengthens WorkTime itself, so every duration derived from it in
            // Activate grows too.
            skillParent.WorkTime += customUptime;
            skillParent.ChangeCoolDown(customCooldown);

            SetupEnemies();
        }

        void SetupEnemies()
        {
            enemies.Clear();

            var heroes = EntityManager.instance.GetEntitiesOfType(Assets._Controllable.BasicEntity.EType.Hero);
            foreach (var he in heroes)
                if (he.EntityTeam != hero.EntityTeam)
                    enemies.Add(he);
        }

        public override bool Activate()
        {
            if(enemies.Count==0)
                SetupEnemies();

			// Every boost lasts exactly one channel; the slow is applied to other heroes, and the
			// rest go to the caster.
			snareBoost.activeTime = skillParent.WorkTime;
			armor.activeTime = skillParent.WorkTime;
			resist.activeTime = skillParent.WorkTime;
			disarmBoost.activeTime = skillParent.WorkTime;
			vBoost.activeTime = skillParent.WorkTime;
			slow.activeTime = skillParent.WorkTime;

			hero.Controller.HandleEntityBoost(snareBoost);
			hero.Controller.HandleEntityBoost(armor);
			hero.Controller.HandleEntityBoost(resist);
			hero.Controller.HandleEntityBoost(disarmBoost);
			hero.Controller.HandleEntityBoost(vBoost);

            hero.AttackMode = AttackMode.Manual;
            
            if (hero.AttackTarget == null)
            {
                // With firstSearch false, this returns the next targetable enemy after the cursor,
                // not the nearest one.
                hero.AttackTarget = FindClosestTarget(hero, false);
            }
            else
            {
                // Syncs the cursor with a target chosen before the cast; if that target is not in
                // enemies, the cursor keeps its old value.
                for (int i = 0; i < enemies.Count; i++)
                    if (enemies[i].Id == hero.AttackTarget.Id)
                        lastEnemyTargetTabId = i;
            }


            EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.Teleport), EffectManager.Transform, hero.Position);

			if(SkillHeroIsLocal)
			{
                camWasFreeMode = _GUI._Daikon.HUD.HUDToggleCamera.instance.SilenceChecked;
                ShowSkillMessage(LanguageManager.GetLocalizedString(LocalizationKey.OMNI_SLASH_INFO));
                PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(skillParent.WorkTime, skillParent.Icon);
			}
            UpdateVisibleIndicator();
			// UpdateTargeting compares against this time to end the stance.
			activeEndTime = Time.time + skillParent.WorkTime;
			var heroes = EntityManager.instance.GetEntitiesOfType(EType.Hero);
			
			foreach(var he in heroes)
            {
			    if(he.Id != hero.Id)
			    {
			    	// Each other hero, allies included, loses a third of its base move speed; for
			    	// example, base 6 gives a value of -1.98. The cast assumes every hero is a
			    	// Mover.
			    	slow.val= -.33f * ((Mover)he).MoveSpeedBaseValue;
			    	he.Controller.HandleEntityBoost(slow);
			    }
            }

			// Stance must be 1 before UpdateTargeting runs, because that method returns at once at
			// stance 0.
			hero.Stance = 1;
            UpdateTargeting();
			return true;
		}

        void UpdateTargeting()
        {
            if (hero.Stance == 0)
                return;

            if(activeEndTime <= Time.time || hero.State==EntityState.Dead)
            {
                // Going from stance 1 to 0 is what OnStanceChange treats as the signal to call
                // FinishSkill.
                hero.Stance = 0;
                return;
            }


            // A dead or missing target is replaced with the next targetable enemy in cursor order.
            if (hero.AttackTarget == null || hero.AttackTarget.State == EntityState.Dead)
                hero.AttackTarget = FindClosestTarget();

            
            if (PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHero.Id == hero.Id)
                UpdateVisualTargeting();


            // The loop stops only through the two early returns above.
            GameManager.instance.StartFunctionAfterTime(UpdateTargeting, 0.1f);

        }

        void OnStanceChange(IHeroControllable sender, int before, int after)
        {
            if (before == 1 && after == 0)
                FinishSkill();
        }

        void OnAttackTargetChanged(IAttackerControllable attacker, IEntityControllable target)
        {
            if (hero.Stance != 1)
                return;

            // While the stance lasts, any target other than the enemy at the cursor, null
            // included, is overridden; the bounds check guards a stale cursor after the list
            // changes.
            if (enemies != null && enemies.Count > lastEnemyTargetTabId)
            {
                if (target==null || enemies[lastEnemyTargetTabId].Id != target.Id)
                    hero.AttackTarget = enemies[lastEnemyTargetTabId];
            }

            UpdateVisibleIndicator();
        }

        void UpdateVisibleIndicator()
        {
            // Created lazily on first use and afterwards only shown or hidden.
            if (visibleTargetIndicator == null)
                visibleTargetIndicator = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFX.VisibleTargetIndicator), EffectManager.Transform, hero.Position).GetOrAddComponent<PositionFollow>();

            if(hero.AttackTarget != null)
            {
                if (!visibleTargetIndicator.gameObject.activeSelf)
                    visibleTargetIndicator.gameObject.SetActive(true);
                
                visibleTargetIndicator.target = hero.AttackTarget.Trans;

            }
            else if (visibleTargetIndicator.gameObject.activeSelf)
                visibleTargetIndicator.gameObject.SetActive(false);
        }

        void FinishSkill()
        {
            if (SkillHeroIsLocal)
            {
                _GUI._Daikon.HUD.HUDToggleCamera.instance.SilenceChecked = camWasFreeMode;
                ClickableObject.BlockAllClicks = false;
                CameraController.instance.SmoothLookAtPoint(hero.Position);
            }
            // Stops any pending movement at the spot where the channel ended.
            hero.MoveTargetPosition = hero.Position;
            if (worldBreakEffect != null && worldBreakEffect.gameObject.activeSelf)
                worldBreakEffect.gameObject.SetActive(false);

            if (visibleTargetIndicator != null)
                visibleTargetIndicator.gameObject.SetActive(false);
        }

        void UpdateVisualTargeting()
        {
            // Switches the camera toggle silently each tick; FinishSkill restores the saved value.
            if (!_GUI._Daikon.HUD.HUDToggleCamera.instance.Checked)
                _GUI._Daikon.HUD.HUDToggleCamera.instance.SilenceChecked = true;

            if (hero.AttackTarget != null)
                CameraController.instance.SmoothLookAtPoint(hero.AttackTarget.Position);
            // Re-asserted every tick and cleared only in FinishSkill.
            ClickableObject.BlockAllClicks = true;

            if (worldBreakEffect == null)
            {
                var obj = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.instance.trans, Vector3.zero);
                worldBreakEffect = obj.gameObject.GetComponent<WorldBreakEffect>();
            }

            if (!worldBreakEffect.gameObject.activeSelf)
                worldBreakEffect.gameObject.SetActive(true);

            if (hero.AttackTarget != null)
                worldBreakEffect.SetTarget(hero.AttackTarget.Trans);
            else
                worldBreakEffect.SetTarget(null);
        }

        /// <summary>
        /// Assumes skill slot 2 of the given hero holds a WorldBreak.
        /// </summary>
        public static Entity FindClosestTarget(IHeroControllable hero, bool firstSearch = false, bool reverse = false)
        {
            return ((WorldBreak)hero.GetSkill(2).ScriptableSkill).FindClosestTarget(firstSearch, reverse);
        }

        /// <summary>
        /// Steps through enemies once from the cursor, forward or backward with wrap-around.
        /// Without firstSearch, it returns the first targetable enemy and leaves the cursor there.
        /// With firstSearch, it scans every enemy and moves the cursor to the nearest one whose
        /// squared distance is under 10000, that is within 100 units. After a full scan the cursor
        /// is back where it began, so null leaves it unchanged.
        /// </summary>
        public Entity FindClosestTarget(bool firstSearch = false, bool reverse = false)
        {
            int closestId = -1;
            float closestDist = 10000f;
            for (int i = 0; i < enemies.Count; i++)
            {
                if (reverse)
                {
                    lastEnemyTargetTabId--;
                    if (lastEnemyTargetTabId < 0)
                    {
                        // Wraps around backwards; for example, with 3 enemies, -1 becomes 2.
                        lastEnemyTargetTabId = enemies.Count + lastEnemyTargetTabId;
                    }
                }
                else
                    lastEnemyTargetTabId = (lastEnemyTargetTabId + 1) % enemies.Count;

                var target = enemies[lastEnemyTargetTabId];

                if (target.IsTargetable)
                {
                    if (firstSearch)
                    {
                        var dist = (target.Position - hero.Position).sqrMagnitude;

                        if (dist < closestDist)
                        {
                            closestDist = dist;
                            closestId = lastEnemyTargetTabId;
                        }
                    }
                    else
                    {
                        return enemies[lastEnemyTargetTabId].LocalEntity;
                    }
                }
            }

            if (closestId >= 0)
            {
                lastEnemyTargetTabId = closestId;
                return enemies[lastEnemyTargetTabId].LocalEntity;
            }

            return null;

        }

        public float CustomDmgBoost { get { return customDmgBoost; } }
	}
}
