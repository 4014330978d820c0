/*
 * Shows the selected hero's stats and the icons of its equipped weapons, garments and talismans in
 * a HUD panel. Nothing is drawn until SetSelectedHero has supplied a hero, since Refresh returns
 * early without one. While the panel is visible, Update calls Refresh at most once every
 * refreshRate seconds. Each stat field caches the value last written to its label, and each icon
 * slot caches its icon name, so a label or texture is rewritten only when the hero's value
 * changes. Start reads two base regeneration values from a healing-spot skill, and these are
 * subtracted from the displayed regeneration. Start also registers the static GetStats as the
 * "stats" debug-console command.
 */
using System.Linq;
using System.Text;
using Assets._Manager;
using Assets._Shop;
using Assets._GUI.HUD.Shop;
using Assets._Inventory.New;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
	public class HUDStats : HUDElement
	{
// ReSharper disable InconsistentNaming
		public dfLabel PlayerNameLabel;

		public dfLabel CharacterNameLabel;
		public dfLabel HealthPointsLabel;
		public dfLabel ManaPointsLabel;
		public dfLabel HealthRegenLabel;
		public dfLabel ManaRegenLabel;
		public dfLabel AttackDamageLabel;
		public dfLabel AttackRangeLabel;
		public dfLabel AttackSpeedLabel;
		public dfLabel VampirismLabel;
		public dfLabel ArmorLabel;
		public dfLabel SpellPowerLabel;
		public dfLabel ResistanceLabel;
		public dfLabel MovementSpeedLabel;
		public dfLabel CooldownReductionLabel;
		public dfLabel ManaLabel;
		public dfLabel ManaRegenSecLabel;
		public dfSprite ManaSprite;
		public dfSprite ManaRegenSprite;
		public dfPanelFlowLayout flowLayout;
		public dfTextureSprite[] weaponIcons;
		public dfTextureSprite[] armorIcons;
		public dfTextureSprite[] talismanIcons;
// ReSharper restore InconsistentNaming

		private readonly string[] weaponIconsNames = new string[3];
		private readonly string[] armorIconsNames = new string[3];
		private readonly string[] talismanIconsNames = new string[3];
		/// <summary>
		/// Time of the last Refresh that had a hero. With refreshRate 0.5, a refresh at 10.0 blocks
		/// Update until Time.time reaches 10.5.
		/// </summary>
		private float lastUpdateTime;
		/// <summary>
		/// -1 acts as "nothing shown yet", so the first Refresh with a hero writes every label
		/// whose stat is not exactly -1.
		/// </summary>
		private float healthPoints = -1;
		private float manaPoints = -1;
		private float healthRegen = -1;
		private float manaRegen = -1;
		private float attackDamage = -1;
		private float attackRange = -1;
		private float attackSpeed = -1;
		private float vampirism = -1;
		private float expertise = -1;
		private float distortion = -1;
		private float armor = -1;
		private float spellPower = -1;
		private float resistance = -1;
		private float movementSpeed = -1;
		private float cooldownReduction = -1;
		private float refreshRate = 0.5f;
		private IHeroControllable selectedHero;
		private HUDShopSlot shopSelectedSlot;
		/// <summary>
		/// Regeneration granted by the "HealingSpotAuraSmall" skill, filled in Start.
		/// RefreshWithoutShopStats subtracts it so the label shows the hero's own regeneration.
		/// </summary>
		private float baseHealthRegen;
		private float baseManaRegen;

		protected override void Start()
		{
			base.Start();
			// Runs before any hero is normally set, so this call usually returns at once; the
			// panel is then hidden until Show is called.
			Refresh();

			DebugConsole.RegisterCommand("stats", GetStats);
			flowLayout.PerformLayout();
			Hide();

			var healingSpotSkill = InitDataManager.instance.GetSkillByName("HealingSpotAuraSmall");
			// The number is taken from the third space-separated token (index 2) of the first
			// effect whose value contains "HPChange". If that token is not a number that
			// float.Parse accepts in the current culture, Start throws there.
			baseHealthRegen = float.Parse(healingSpotSkill.allyAbilityEffect.FirstOrDefault(e => e.value.Contains("HPChange")).value.Split(' ')[2]);
			baseManaRegen = float.Parse(healingSpotSkill.allyAbilityEffect.FirstOrDefault(e => e.value.Contains("ManaRegen")).value.Split(' ')[2]);
		}

		private void Update()
		{
			// Skips the refresh while hidden, or until refreshRate seconds have passed since the
			// last one; the comparison is strict, so a refresh happens once Time.time equals
			// lastUpdateTime + refreshRate.
			if(!IsVisible || lastUpdateTime + refreshRate > Time.time)
			{
				return;
			}

			Refresh();
		}


		public override void Show()
		{
			// In tutorial mode the panel stays hidden whatever the caller asks.
			if(TutorialManager.IsTutorialModeOn)
			{
				return;
			}

			base.Show();
		}

		public override void Hide()
		{
			base.Hide();
		}

		/// <summary>
		/// Order: energy labels, then the timestamp, then the cached stat labels, then equipment
		/// icons. GetSlotsByCategory must return at least three slots per category, and each icon
		/// array needs three entries, or indexing throws.
		/// </summary>
		public void Refresh()
		{
			if(selectedHero == null)
			{
				return;
			}

			SetEnergyTypeLabels();

			lastUpdateTime = Time.time;

			RefreshWithoutShopStats();


			var weaponSlots = selectedHero.Inventory.GetSlotsByCategory(ShopCategory.Weapon);
			var armorSlots = selectedHero.Inventory.GetSlotsByCategory(ShopCategory.Garment);
			var talismanSlots = selectedHero.Inventory.GetSlotsByCategory(ShopCategory.Talisman);

			for(var i = 0; i < 3; i++)
			{
				if(weaponSlots[i].Item != null)
				{
					// The texture is swapped only when the icon name changes, so the same item
					// stays untouched across refreshes.
					if(weaponSlots[i].Item.IconName != weaponIconsNames[i])
					{
						weaponIconsNames[i] = weaponSlots[i].Item.IconName;
						weaponIcons[i].Texture = weaponSlots[i].Item.Icon;
						weaponIcons[i].Material = null;
					}
				}
				else
				{
					// Emptying a slot clears its cached name, so any item equipped later counts as
					// new.
					weaponIconsNames[i] = string.Empty;
					weaponIcons[i].Texture = null;
				}
			}

			for(var i = 0; i < 3; i++)
			{
				if(armorSlots[i].Item != null)
				{
					if(armorSlots[i].Item.IconName != armorIconsNames[i])
					{
						armorIconsNames[i] = armorSlots[i].Item.IconName;
						armorIcons[i].Texture = armorSlots[i].Item.Icon;
						armorIcons[i].Material = null;
					}
				}
				else
				{
					armorIconsNames[i] = string.Empty;
					armorIcons[i].Texture = null;
				}
			}

			for(var i = 0; i < 3; i++)
			{
				if(talismanSlots[i].Item != null)
				{
					if(talismanSlots[i].Item.IconName != talismanIconsNames[i])
					{
						talismanIconsNames[i] = talismanSlots[i].Item.IconName;
						talismanIcons[i].Texture = talismanSlots[i].Item.Icon;
						talismanIcons[i].Material = null;
					}
				}
				else
				{
					talismanIconsNames[i] = string.Empty;
					talismanIcons[i].Texture = null;
				}
			}
		}

		private void SetEnergyTypeLabels()
		{
			ManaSprite.SpriteName = selectedHero.SkillEnergyType.ToString().ToLower();

			// Picks localized label texts and sprite names for the hero's energy type. Any type
			// not listed falls back to the mana texts and sprites.
			switch(selectedHero.SkillEnergyType)
			{
				case EnergyType.Mana:
					ManaLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.MANA_POINTS);
					ManaRegenSecLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.MANAREGEN_POINTS);
					ManaRegenSprite.SpriteName = "ManaRegen";
					ManaSprite.SpriteName = "Mana";
					break;

				case EnergyType.Focus:
					ManaLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.FOCUS_POINTS);
					ManaRegenSecLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.FOCUSREGEN_POINTS);
					ManaRegenSprite.SpriteName = "focus-regen";
					ManaSprite.SpriteName = "focus";
					break;

				case EnergyType.Stamina:
					ManaLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.STAMINA_POINTS);
					ManaRegenSecLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.STAMINAREGEN_POINTS);
					ManaRegenSprite.SpriteName = "stamina-regen";
					ManaSprite.SpriteName = "stamina";
					break;
				default:
					ManaLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.MANA_POINTS);
					ManaRegenSecLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.MANAREGEN_POINTS);
					ManaRegenSprite.SpriteName = "ManaRegen";
					ManaSprite.SpriteName = "Mana";
					break;
			}
		}

		/// <summary>
		/// Formats each stat only when it differs from the cached value. Fractions become whole
		/// numbers: attack speed 1.25 shows "125", armor 0.3 shows "30%", and attack range 2 shows
		/// "2.00".
		/// </summary>
		private void RefreshWithoutShopStats()
		{
			if(healthPoints != selectedHero.MaxLife)
			{
				healthPoints = selectedHero.MaxLife;
				HealthPointsLabel.Text = Mathf.RoundToInt(healthPoints).ToString();
			}

			if(manaPoints != selectedHero.MaxMana)
			{
				manaPoints = selectedHero.MaxMana;
				ManaPointsLabel.Text = Mathf.RoundToInt(manaPoints).ToString();
			}

			if(healthRegen != selectedHero.LifeRegen)
			{
				healthRegen = selectedHero.LifeRegen;
				// Example: LifeRegen 7 with a base of 2 shows 5. A value below the base is shown
				// unchanged, so 1 with a base of 2 shows 1.
				if(healthRegen >= baseHealthRegen) healthRegen -= baseHealthRegen;
				HealthRegenLabel.Text = Mathf.RoundToInt(healthRegen).ToString();
			}

			if(manaRegen != selectedHero.ManaRegen)
			{
				manaRegen = selectedHero.ManaRegen;
				if (manaRegen >= baseManaRegen) manaRegen -= baseManaRegen;
				ManaRegenLabel.Text = Mathf.RoundToInt(manaRegen).ToString();
			}

			if(attackDamage != selectedHero.Damage)
			{
				attackDamage = selectedHero.Damage;
				AttackDamageLabel.Text = Mathf.RoundToInt(attackDamage).ToString();
			}

			if(attackRange != selectedHero.AttackRange)
			{
				attackRange = selectedHero.AttackRange;
				AttackRangeLabel.Text = attackRange.ToString("0.00");
			}

			if(attackSpeed != selectedHero.AttackSpeed)
			{
				attackSpeed = selectedHero.AttackSpeed;
				AttackSpeedLabel.Text = (attackSpeed * 100).ToString("0");
			}

			if(vampirism != selectedHero.Vampirism)
			{
				vampirism = selectedHero.Vampirism;
				VampirismLabel.Text = Mathf.RoundToInt(vampirism * 100) + "%";
			}

			if(armor != selectedHero.Armor)
			{
				armor = selectedHero.Armor;
				ArmorLabel.Text = Mathf.RoundToInt(armor * 100) + "%";
			}

			if(spellPower != selectedHero.AbilityPower)
			{
				spellPower = selectedHero.AbilityPower;
				SpellPowerLabel.Text = Mathf.RoundToInt(spellPower).ToString();
			}

			if(resistance != selectedHero.MagicResistance)
			{
				resistance = selectedHero.MagicResistance;
				ResistanceLabel.Text = Mathf.RoundToInt(resistance * 100) + "%";
			}

			if(movementSpeed != selectedHero.MoveSpeed)
			{
				movementSpeed = selectedHero.MoveSpeed;
				MovementSpeedLabel.Text = (movementSpeed * 100).ToString("0");
			}

			if(cooldownReduction != selectedHero.CooldownReduction)
			{
				cooldownReduction = selectedHero.CooldownReduction;
				CooldownReductionLabel.Text = Mathf.RoundToInt(cooldownReduction * 100).ToString("0") + "%";
			}
		}

        /// <summary>
        /// Refreshes as soon as the panel becomes visible instead of waiting for the next timed
        /// Update.
        /// </summary>
        private void OnIsVisibleChanged(dfControl c, bool isVisible)
        {
            if (isVisible)
                Refresh();
        }

		/// <summary>
		/// A null hero is ignored and the previous hero stays selected. Cached stat values are not
		/// reset, so labels change only where the new hero's values differ.
		/// </summary>
		public void SetSelectedHero(IHeroControllable hero)
		{
			if(hero == null)
			{
				return;
			}

			selectedHero = hero;
			PlayerNameLabel.Text = selectedHero.EntityName;
			CharacterNameLabel.Text = selectedHero.LocalEntity.LocalizedEntityName;
		}

		/// <summary>
		/// Maps Basic, Advanced and Peak to slot indices 0, 1 and 2, and any other tier to -1.
		/// </summary>
		private int SlotFromTier(ItemTier tier)
		{
			if(tier == ItemTier.Basic)
			{
				return 0;
			}

			if(tier == ItemTier.Advanced)
			{
				return 1;
			}

			if(tier == ItemTier.Peak)
			{
				return 2;
			}

			return -1;
		}

		/// <summary>
		/// Debug-console handler: args[1] must be an entity id that int.Parse accepts, or it
		/// throws. Any entity that is not a Hero yields "No entity". Fractions are scaled by 100
		/// with two decimals, so Armor 0.25 prints "25.00". The hero must have skills at indices 0
		/// to 2.
		/// </summary>
		public static object GetStats(params string[] args)
		{
			var hero = Singleton<EntityManager>.instance.GetEntity(int.Parse(args[1])) as Hero;
			if(hero == null)
			{
				return "No entity";
			}

			var sb = new StringBuilder();

			sb.AppendLine(hero.EntityName);
			sb.AppendLine("Exp: " + hero.ExpProgress);
			sb.AppendLine("Life: " + hero.MaxLife);
			sb.AppendLine("Mana: " + hero.MaxMana);
			sb.AppendLine("LifeRegen: " + hero.LifeRegen);
			sb.AppendLine("ManaRegen: " + hero.ManaRegen);
			sb.AppendLine("Damage: " + hero.Damage);
			sb.AppendLine("Armor: " + (hero.Armor * 100).ToString("0.00"));
			sb.AppendLine("AttackSpeed: " + hero.AttackSpeed.ToString("0.00"));
			sb.AppendLine("MoveSpeed: " + hero.MoveSpeed.ToString("0.00"));
			sb.AppendLine("MagicResistance: " + (hero.MagicResistance*100).ToString("0.00"));
			sb.AppendLine("AttackRange: " + hero.AttackRange.ToString("0.00"));
			sb.AppendLine("AbilityPower: " + hero.AbilityPower);
			sb.AppendLine("Vampirism: " + (100*hero.Vampirism).ToString("0.00")+"%");
			sb.AppendLine("CooldownReduction: " + (100*hero.CooldownReduction).ToString("0.00")+"%");
			sb.AppendLine("Distortion: " + (100*hero.Distortion).ToString("0.00"));
			sb.AppendLine("Expertise: " + (100*hero.Expertise).ToString("0.00"));
			sb.AppendLine("Level: " + hero.Lvl);
			sb.AppendLine("Skills: " + hero.GetSkill(0).Level + "  " + hero.GetSkill(1).Level + "  " + hero.GetSkill(2).Level);
			sb.AppendLine("Skills: " + hero.GetSkill(0).SkillName + "  " + hero.GetSkill(1).SkillName + "  " + hero.GetSkill(2).SkillName);

			return sb.ToString();
		}
	}
}
