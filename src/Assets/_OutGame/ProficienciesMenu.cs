/*
 * Drives the character page where a hero spends points on an Item track and a Skill track.
 * InitWithHeroInitValues loads the saved points and tier markers into two ProficiencyItem widgets.
 * After that, clicks and horizontal drags on a zipper spend one point at a time through the
 * Upgrade methods, which update the local counter, the widget and the hero together. Each path
 * then calls RefreshZippersState so the remaining-points label and the zipper sprites match
 * usedProficiences. Character stats are refreshed after clicks, resets and drag ends, but not
 * after each upgrade during a drag.
 */
using System;
using System.Linq;

using Galmetec.ServerEngine.Client.Model;

using LinqTools;

using UnityEngine;

namespace Assets._OutGame
{
	using _GUI = global::_GUI;
	public class ProficienciesMenu : _GUI._Daikon.Menu.Profile.UICharacterMenuPage
	{
		public dfControl Book;
		public dfControl ProficienciesInBook;

		public ProficiencyItem proficiencyItem;
		public ProficiencyItem proficiencySkillItem;

		public dfControl HeroViewPanel;

		public ParticleSystem VFXSkillLevelUp;
		public ParticleSystem VFXSkillLevelUpLast;
		public ParticleSystem VFXSkillLevelUpMaxLightening;

		public ParticleSystem VFXItemsLevelUp;
		public ParticleSystem VFXItemsLevelUpLast;
		public ParticleSystem VFXItemsLevelUpMaxLightening;

		public dfLabel proficiencyPointsLabel;

		public ProficiencyTooltip tooltipSkill;
		public ProficiencyTooltip tooltipItem;

		/// <summary>
		/// Set only by proficienciesInitializedOnHero, so Reset and the upgrade methods must not
		/// run before the first init.
		/// </summary>
		Hero hero;

		/// <summary>
		/// Points spent across both tracks. The spending checks compare it with profPoints, and the
		/// label shows their difference.
		/// </summary>
		[HideInInspector]
		public int usedProficiences;
		/// <summary>
		/// Points available, equal to the hero's level. For example, a level 5 hero with 3 Item and
		/// 2 Skill points has used 5 and shows 0 remaining.
		/// </summary>
		private int profPoints;

		private bool isDragging;
		private bool isDraggingWithMouse;
		/// <summary>
		/// Index into Input.touches of the touch that began the drag. It is read back in Update
		/// when the drag did not start with a mouse button.
		/// </summary>
		private int touchDragging;

		/// <summary>
		/// GUI-space pointer position at drag start. It is moved forward each time a drag step
		/// spends a point.
		/// </summary>
		private Vector2 startPosition;

		private dfControl currentZipper;

		private _GUI._Daikon.Menu.Profile.UICharacterMenu characterMenu;

		/// <summary>
		/// Found lazily on the parent control's GameObject and cached after the first successful
		/// lookup.
		/// </summary>
		public _GUI._Daikon.Menu.Profile.UICharacterMenu CharacterMenu
		{
			get
			{
				if (this.characterMenu == null)
					this.characterMenu = Control.Parent.gameObject.GetComponent<_GUI._Daikon.Menu.Profile.UICharacterMenu>();

				return this.characterMenu;
			}
		}

		/// <summary>
		/// Destroy on a ParticleSystem removes that component, not its GameObject.
		/// </summary>
		protected void OnDestroy()
		{
			Destroy(VFXSkillLevelUp);
			Destroy(VFXSkillLevelUpLast);
			Destroy(VFXSkillLevelUpMaxLightening);
			Destroy(VFXItemsLevelUp);
			Destroy(VFXItemsLevelUpLast);
			Destroy(VFXItemsLevelUpMaxLightening);
		}

		public override void Hide()
		{
			base.Hide();

			ProficienciesInBook.Hide();
			Book.Hide();
			tooltipSkill.Hide();
			tooltipItem.Hide();
		}

		public override void Show()
		{
			Book.Show();
			ProficienciesInBook.Show();
			HeroViewPanel.Show();

			base.Show();
		}

		/// <summary>
		/// The widgets are reset before Init because Init adds used-item prefabs without clearing
		/// the ones already there.
		/// </summary>
		public override void InitWithHeroInitValues(Hero hero)
		{
			base.InitWithHeroInitValues(hero);
			proficiencyItem.ResetProficiency();
			proficiencySkillItem.ResetProficiency();
			proficienciesInitializedOnHero(hero);
			RefreshZippersState();
		}

		void proficienciesInitializedOnHero(Hero hero)
		{
			this.hero = hero;
			// The total budget is the hero level, so every level grants one point to split between
			// the tracks.
			profPoints = hero.HeroDataBaseValues.Level;
			// Reads the first two proficiency entries by position, while the per-track values
			// below are looked up by type.
			usedProficiences = hero.HeroDataBaseValues.Proficiencies[0].Points + hero.HeroDataBaseValues.Proficiencies[1].Points;

			// Both lookups must find an entry, because Points is read from each below.
			var itemProficiency = hero.HeroDataBaseValues.Proficiencies.FirstOrDefault(p => p.Type == "Item");
			var skillProficiency = hero.HeroDataBaseValues.Proficiencies.FirstOrDefault(p => p.Type == "Skill");

			var itemHeroProficiency = hero.HeroInitDataValues.proficienciesTiers.FirstOrDefault(p => p.HeroProficiencyType == ProficiencyType.Item);
			var skillHeroProficiency = hero.HeroInitDataValues.proficienciesTiers.FirstOrDefault(p => p.HeroProficiencyType == ProficiencyType.Skill);

			// The three tier indexes set where each tier marker sits on the track.
			proficiencyItem.Init(itemProficiency.Points, usedProficiences < profPoints, itemHeroProficiency.TierIndexes[0], itemHeroProficiency.TierIndexes[1], itemHeroProficiency.TierIndexes[2]);
			proficiencySkillItem.Init(skillProficiency.Points, usedProficiences < profPoints, skillHeroProficiency.TierIndexes[0], skillHeroProficiency.TierIndexes[1], skillHeroProficiency.TierIndexes[2]);
		}

		public override void Clear()
		{
			base.Clear();
			proficiencyItem.Clear();
			proficiencySkillItem.Clear();
		}

		public void OnProficiencyItemClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// A track cannot pass the hero level or the cap of 10, and at least one unspent point
			// must remain.
			if (proficiencyItem.itemLevel < profPoints && usedProficiences < profPoints && proficiencyItem.itemLevel < 10)
			{
				// Reaching level 10 plays the final effect and the lightning effect instead of the
				// normal level-up effect.
				if (proficiencyItem.itemLevel + 1 == 10)
				{
					VFXItemsLevelUpLast.gameObject.SetActive(true);
					VFXItemsLevelUpLast.Play(true);
					VFXItemsLevelUpMaxLightening.gameObject.SetActive(true);
					VFXItemsLevelUpMaxLightening.Play(true);
				}
				else
				{
					VFXItemsLevelUp.gameObject.SetActive(true);
					VFXItemsLevelUp.Play(true);
				}

				UpgradeProficiencyItem();
			}
			// Runs even when no point was spent, so the zipper sprites and the label always match
			// the current counters.
			RefreshZippersState();
			// Marks the click as handled.
			mouseEvent.Use();

			CharacterMenu.RefreshStats();
			CharacterMenu.equipmentPanel.RefreshEquippedItems();
		}

		/// <summary>
		/// Order matters: the counter and widget move first, then the hero records the point under
		/// the "Item" type name.
		/// </summary>
		void UpgradeProficiencyItem()
		{
			Singleton<AudioManager>.instance.PlayGUI(GUIAudioEventCode.PROFICIENCY_UPGRADE);
			usedProficiences++;
			proficiencyItem.MoveNext();
			hero.InsertProficiencyPoint("Item");
		}

		public void OnProficiencySkillItemClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			// Same rules as the Item handler, applied to the Skill track with its own effects.
			if (this.proficiencySkillItem.itemLevel < this.profPoints && this.usedProficiences < this.profPoints && this.proficiencySkillItem.itemLevel < 10)
			{
				if (this.proficiencySkillItem.itemLevel + 1 == 10)
				{
					this.VFXSkillLevelUpLast.gameObject.SetActive(true);
					this.VFXSkillLevelUpLast.Play(true);
					this.VFXSkillLevelUpMaxLightening.gameObject.SetActive(true);
					this.VFXSkillLevelUpMaxLightening.Play(true);
				}
				else
				{
					this.VFXSkillLevelUp.gameObject.SetActive(true);
					this.VFXSkillLevelUp.Play(true);
				}

				UpgradeProficiencySkillItem();
			}
			RefreshZippersState();
			mouseEvent.Use();

			CharacterMenu.RefreshStats();
			CharacterMenu.equipmentPanel.RefreshEquippedItems();
		}

		void UpgradeProficiencySkillItem()
		{
			Singleton<AudioManager>.instance.PlayGUI(GUIAudioEventCode.PROFICIENCY_UPGRADE);
			this.usedProficiences++;
			this.proficiencySkillItem.MoveNext();
			this.hero.InsertProficiencyPoint("Skill");
		}

		/// <summary>
		/// Both zippers show as movable while any point is unspent. The label shows profPoints
		/// minus usedProficiences.
		/// </summary>
		public void RefreshZippersState()
		{
			proficiencyItem.SetZipperState(usedProficiences != profPoints);
			proficiencySkillItem.SetZipperState(usedProficiences != profPoints);
			proficiencyPointsLabel.Text = (profPoints - usedProficiences).ToString();
		}

		public void OnResetButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
		{
			Reset();
		}

		/// <summary>
		/// Ignored while the page is hidden. Otherwise it refunds every point, repeats the
		/// RefreshZippersState updates inline with usedProficiences at 0, and then clears the
		/// hero's saved proficiencies.
		/// </summary>
		public void Reset()
		{
			if (!IsVisible)
				return;

			this.usedProficiences = 0;
			this.proficiencyItem.ResetProficiency();
			this.proficiencySkillItem.ResetProficiency();
			this.proficiencyItem.SetZipperState(this.usedProficiences != this.profPoints);
			this.proficiencySkillItem.SetZipperState(this.usedProficiences != this.profPoints);
			this.proficiencyPointsLabel.Text = (this.profPoints - this.usedProficiences).ToString();

			this.hero.ResetProficiencies();

			CharacterMenu.RefreshStats();
			CharacterMenu.equipmentPanel.RefreshEquippedItems();
		}

		/// <summary>
		/// A zipper sits at the same position for levels 0 and 1. Grabbing an empty track therefore
		/// spends its first point at once, and later points come from horizontal movement in
		/// Update.
		/// </summary>
		void ZippersContainerOnDragStart(dfControl control, dfDragEventArgs dragEvent)
		{
			if (control == this.proficiencySkillItem.zippersContainer && this.proficiencySkillItem.itemLevel == 0)
			{
				if (this.proficiencySkillItem.itemLevel < 10 && this.usedProficiences < this.profPoints)
				{
					UpgradeProficiencySkillItem();
				}
				RefreshZippersState();
			}
			if (control == this.proficiencyItem.zippersContainer && this.proficiencyItem.itemLevel == 0)
			{
				if (this.proficiencyItem.itemLevel < 10 && this.usedProficiences < this.profPoints)
				{
					UpgradeProficiencyItem();
				}
				RefreshZippersState();
			}
			this.isDragging = true;
			Vector2 inputPosition = Vector2.zero;
			// A held left or right mouse button marks a mouse drag. Otherwise the first touch that
			// has not ended or been cancelled is tracked.
			if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
			{
				this.isDraggingWithMouse = true;
				inputPosition = Input.mousePosition;
			}
			else
			{
				for (int i = 0; i < Input.touches.Count(); ++i)
				{
					Touch touch = Input.touches[i];
					if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
					{
						this.touchDragging = i;
						inputPosition = touch.position;
						break;
					}
				}
				this.isDraggingWithMouse = false;
			}

			dragEvent.State = dfDragDropState.Dragging;
			dragEvent.Use();

			// Screen positions are converted to GUI units, the same units as
			// ProficiencyItem.zipperStep.
			this.startPosition = control.GetManager().ScreenToGui(inputPosition);
			this.currentZipper = control;
		}

		/// <summary>
		/// The drag flag is cleared and stats are refreshed once here, not after every step spent
		/// during the drag.
		/// </summary>
		void ZippersContainerOnDragEnd(dfControl control, dfDragEventArgs dragEvent)
		{
			if (!this.isDragging)
				return;

			this.isDragging = false;
			dragEvent.State = dfDragDropState.None;
			dragEvent.Use();

			CharacterMenu.RefreshStats();
			CharacterMenu.equipmentPanel.RefreshEquippedItems();
		}
		/// <summary>
		/// While dragging, the pointer's GUI x is compared with startPosition every frame.
		/// </summary>
		void Update()
		{
			if (!this.isDragging)
				return;

			Vector2 inputPosition = Vector2.zero;
			if (isDraggingWithMouse)
			{
				inputPosition = Input.mousePosition;
			}
			else if (Input.touches.Count() > 0)
			{
				Touch touch = Input.GetTouch(touchDragging);
				inputPosition = touch.position;
			}

			var guiPos = this.currentZipper.GetManager().ScreenToGui(inputPosition);
			// Each time the pointer moves more than zipperStep (85) units to the right, one point
			// is spent. For example, starting at x=100, the first point is spent past 185.
			// startPosition then becomes the current x, so the next point needs another 85 units.
			// Moving left never refunds a point.
			if ((guiPos - startPosition).x > ProficiencyItem.zipperStep)
			{
				if (this.currentZipper == this.proficiencySkillItem.zippersContainer)
				{
					if (this.proficiencySkillItem.itemLevel < 10 && this.usedProficiences < this.profPoints)
					{
						UpgradeProficiencySkillItem();
						// startPosition advances only when a point was actually spent.
						startPosition = guiPos;
					}
					RefreshZippersState();
				}
				if (this.currentZipper == this.proficiencyItem.zippersContainer)
				{
					if (this.proficiencyItem.itemLevel < 10 && this.usedProficiences < this.profPoints)
					{
						UpgradeProficiencyItem();
						startPosition = guiPos;
					}
					RefreshZippersState();
				}
			}
		}
	}
}
