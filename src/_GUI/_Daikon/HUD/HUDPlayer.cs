/*
 * Drives the player panel for whichever entity is selected. SelectEntity swaps event
 * subscriptions, passes the selection to the skill, boost, target, stats and consumable panels,
 * and sets up the avatar, gold and mana widgets. Update then reads life, mana, gold, score, level
 * and experience every frame and writes only the values that changed. selectedEntity and
 * selectedHero are the shared state, and selectedHero is non-null only while the selection is a
 * hero. Bars ease toward their targets through the HP, MP and XP setters rather than jumping.
 */
using System;
using _GUI._Daikon.Layout;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
	public class HUDPlayer : HUDElement
	{
	  
	  public dfTextureSprite avatar;
		public dfProgressBar HPProgressBar;
		public dfProgressBar ManaProgressBar;
		public dfRadialSprite barXP;
		public dfLabel manaText;
		public dfLabel hpText;
		public dfLabel gold;
		public dfLabel level;
		public dfLabel kills;
		public dfLabel deaths;

    public dfControl pressedAvatarOverlay;

    public dfControl PlayerAvatarButton;

    /// <summary>
    /// Time.time of the last single click on the avatar; OnHeroAvatar compares against it to detect
    /// a second click within 0.5 s.
    /// </summary>
    private float lastAvatarClick;

    private IEntityControllable selectedEntity;
    private IHeroControllable selectedHero;
    
    // max props for tween on new value
    public float MaxHP;
	  public float MaxMana;

	  public Texture2D Avatar
	  {
      get { return this.avatar.Texture as Texture2D; }
      set { avatar.Texture = value; }
	  }

	  public float HP
	  {
      get { return this.HPProgressBar.Value; }
	    set
	    {
	      // Each set moves only part of the way. At 60 fps, 10 * deltaTime is about 0.167, so a
	      // bar at 0.5 set to 1.0 becomes about 0.583, and repeated calls from Update ease it in
	      // over several frames.
	      this.HPProgressBar.Value = Mathf.Lerp(this.HPProgressBar.Value, value, 10 * Time.deltaTime);
	    }
	  }

    public float MP
    {
      get { return this.ManaProgressBar.Value; }
      set
      {
        this.ManaProgressBar.Value = Mathf.Lerp(this.ManaProgressBar.Value, value, 10 * Time.deltaTime);
      }
    }

    public float XP
    {
      get { return this.barXP.FillAmount; }
      set
      {
        // Eases like HP; the value received here is already mapped into the radial fill range by
        // UpdateExpProgress.
        this.barXP.FillAmount = Mathf.Lerp(this.barXP.FillAmount, value, 10 * Time.deltaTime);
      }
    }

    private int levelValue;
    public int Level
    {
      get { return levelValue; }
      set
      {
        levelValue = value;
        this.level.Text = value.ToString();
      }
    }

    private int killsValue;
    public int Kills
    {
      get { return killsValue; }
      set
      {
        killsValue = value;
        this.kills.Text = value.ToString();
      }
    }

    private int deathsValue;
    public int Deaths
    {
      get { return deathsValue; }
      set
      {
        deathsValue = value;
        this.deaths.Text = value.ToString();
      }
    }

    private int goldValue;
    public int Gold
    {
      get { return goldValue; }
      set
      {
        goldValue = value;
        this.gold.Text = value.ToString();
      }
    }

	  protected override void Awake()
	  {

      base.Awake();
      // The pressed overlay starts hidden and is shown only while the avatar button is held down.
      pressedAvatarOverlay.Hide();

      // The local hero reaches SelectEntity through this event.
      PlayerManager.instance.onLocalHeroSet += OnLocalHeroSet;

      PlayerAvatarButton.MouseDown += OnMouseDownAvatarOverlay;
      PlayerAvatarButton.MouseUp += OnMouseUpAvatarOverlay;
	  }

    private void OnMouseUpAvatarOverlay(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
      pressedAvatarOverlay.Hide();
    }

    private void OnMouseDownAvatarOverlay(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
      pressedAvatarOverlay.Show();
    }

    protected void OnDestroy()
	  {
      // The implicit bool check on the Unity object skips unsubscribing when the manager is
      // already gone at teardown.
      if (PlayerManager.instance)
      {
        PlayerManager.instance.onLocalHeroSet -= OnLocalHeroSet;
      }

      // Removes the target-change handler so that the attacker no longer calls back into this
      // destroyed panel.
      if (selectedEntity is IAttackerControllable)
      {
        (((selectedEntity as IAttackerControllable).LocalEntity) as Attacker).onAttackTargetChanged -= OnSelectedAttackerTargetChange;
	}

      selectedEntity = null;
	  }

    public void SetEnergyType(EnergyType energy)
    {
      this.ManaProgressBar.ProgressColor = EnergyColors.GetColor32(energy, 1.2f);
	  }

	  void Update()
	  {     
      // exit to avoid unsync bug when destructed new entity
      if(selectedEntity == null || !selectedEntity.Inited || 
        (UnityEngine.Object)this == null) return;

      // The cast to UnityEngine.Object above uses Unity's overloaded equality, which reports a
      // destroyed component as null.
      var lifeProgress = CalcLifeProgress();
      var manaProgress = CalcManaProgress();

      // A dead selection shows empty bars and the respawn countdown in place of its last life and
      // mana values.
      if (selectedEntity.State == EntityState.Dead)
      {
        manaProgress = 0;
        lifeProgress = 0;
        UpdateRespawn();
      }

      UpdateGold();
      UpdateScores();

      UpdateLife(lifeProgress);
      UpdateMana(manaProgress);
      UpdateLevel();
      UpdateExpProgress();
	  }

    private float CalcLifeProgress()
    {
      // Ratio of current to maximum life; for example, 450 of 600 gives 0.75.
      return (float)selectedEntity.Life / (float)selectedEntity.MaxLife;
    }

    private float CalcManaProgress()
    {
      if (selectedHero == null) return 0;

      // Heroes whose MaxMana is 2 or less show an empty mana bar.
      if (selectedHero.MaxMana > 2)
      {
        return selectedHero.Mana / selectedHero.MaxMana;
	  }

      return 0;
	  }

    private void UpdateRespawn()
    {
      if (selectedHero == null) return;

      // Adding 0.5 makes HUDRespawn's truncation to int round to the nearest second: 3.6 s shows
      // as 4 and 3.4 s shows as 3.
      TimeSpan timeLeft = TimeSpan.FromSeconds(selectedHero.TimeLeftToRespawn + 0.5f);

      // Manual respawns and non-playing states hide the countdown. Otherwise, when the
      // synchronized respawn quest exists, its shared clock is shown in place of the hero's own
      // timer.
      if (selectedHero.IsManualRespawning ||
        GameStateManager.Current.Type != GameStateType.PlayingGame)
      {
        GUIManager.instance.GameLayout.HudRespawn.Hide();
      }
      else if (SynchroRespawnQuest.instance != null)
      {
        float globTimeLeft = SynchroRespawnQuest.instance.GlobalRespawnTimeLeft;
        GUIManager.instance.GameLayout.HudRespawn.ShowRespawn(globTimeLeft + 0.5f);

      }
      else
      {
        GUIManager.instance.GameLayout.HudRespawn.ShowRespawn((float)timeLeft.TotalSeconds);
      }
    }

    private void UpdateScores()
    {
      int rKills = 0;
      int rDeaths = 0;

      if (selectedHero != null && selectedHero.Score != null)
      {
        // The kills label counts assists as well, so 3 kills and 2 assists show as 5.
        rKills = selectedHero.Score.Kills + selectedHero.Score.Assists;     
        rDeaths = selectedHero.Score.Deaths;
      }

      // Labels are written only when a count changes, which avoids rebuilding their text every
      // frame.
      if (rKills != Kills) Kills = rKills;
      if (rDeaths != Deaths) Deaths = rDeaths;
    }
    

    private void UpdateLife(float lifeProgress)
    {
      // Refreshes when the ratio differs by more than 0.0005 or the maximum by more than 0.1.
      // Because HP eases, this keeps firing each frame until the bar has nearly reached its
      // target.
      if (Mathf.Abs(HP - lifeProgress) > 0.0005f || Mathf.Abs(MaxHP - (float)selectedEntity.MaxLife) > 0.1f)
      {
        HP = lifeProgress;
        MaxHP = selectedEntity.MaxLife;
        this.hpText.Text = Mathf.FloorToInt(selectedEntity.Life) + "/" + Mathf.FloorToInt(selectedEntity.MaxLife);
      }
    }

    private void UpdateMana(float manaProgress)
    {
      if (selectedHero == null) return;
     
      if (Mathf.Abs(MP - manaProgress) > 0.0005f || Mathf.Abs(selectedHero.MaxMana - MaxMana) > 0.1f)
      {
        MP = manaProgress;
        MaxMana = selectedHero.MaxMana;

        // Numeric text appears only when MaxMana exceeds 10. Between 2 and 10 the bar still fills
        // but the label stays blank.
        if (selectedHero.MaxMana > 10)
        {

          this.manaText.Text = Mathf.FloorToInt(selectedHero.Mana) + "/" + Mathf.FloorToInt(selectedHero.MaxMana);
        }
        else
        {
          this.manaText.Text = string.Empty;
        }
      }
    }

    private void UpdateGold()
    {
      if (selectedHero == null || 
        selectedHero.Wallet == null) return;

      // The cast truncates a fractional cash value, so 99.9 shows as 99.
      if (this.Gold != (int)selectedHero.Wallet.Cash)
      {
        this.Gold = (int)selectedHero.Wallet.Cash;
      }
    }

    private void UpdateLevel()
    {
      if (this.Level != selectedEntity.Lvl)
      {
        this.Level = selectedEntity.Lvl;
      }
    }

    private void UpdateExpProgress()
    {
      float tmpXp = selectedEntity.ExpProgress;
      // Progress from 0 to 1 is mapped into the 0.670 to 0.908 fill range of the radial sprite;
      // halfway gives 0.670 + 0.5 × 0.238 = 0.789.
      tmpXp = Mathf.Lerp(0.670f, 0.908f, tmpXp);

      // This is an exact float comparison. Since the XP setter eases, the setter keeps being
      // called until the fill equals the target.
      if (this.XP != tmpXp)
      {
        this.XP = tmpXp;
	  }
	  }

    public void OnHeroAvatar()
    {
      if (selectedEntity == null) return;

      // A second click within 0.5 s toggles character centering. A slower click pans the camera to
      // the entity and starts a new timing window, while a toggle leaves lastAvatarClick
      // unchanged, so a third quick click toggles again.
      if (Time.time - lastAvatarClick < 0.5f)
      {
        if (CameraController.instance.CharacterCentering)
        {
          CameraController.instance.CharacterCentering = false;
        }
        else
        {
          CameraController.instance.SetCenteringOnEntity(this.selectedEntity, 0);
        }
      }
      else
      {
        CameraController.instance.SmoothLookAtPoint(selectedEntity.Position);
        this.lastAvatarClick = Time.time;
	  }
    }

    public void OnHeroStats()
    {
      this.SelectEntity(PlayerManager.instance.LocalHero);
    }

    private void OnLocalHeroSet()
    {
      this.SelectEntity(PlayerManager.instance.LocalHero);
    }

    public IHeroControllable SelectedHero { get { return selectedHero; } }

    public void SelectEntity(IEntityControllable entity)
    {
      // The old selection is unsubscribed under the same condition under which it was subscribed,
      // so each subscription is paired with one removal.
      if (selectedEntity is IAttackerControllable && !selectedEntity.Controller.IsLocalInput)
	  {
        (((selectedEntity as IAttackerControllable).LocalEntity) as Attacker).onAttackTargetChanged -= OnSelectedAttackerTargetChange;
      }

      this.selectedEntity = entity;

      if (selectedEntity is IAttackerControllable && !selectedEntity.Controller.IsLocalInput)
      {
        (((selectedEntity as IAttackerControllable).LocalEntity) as Attacker).onAttackTargetChanged += OnSelectedAttackerTargetChange;
	  }

      this.Show();
      this.selectedEntity = entity;

      HUDSkills.instance.SelectEntity(selectedEntity);
      UIGameLayout.instance.BoostQueue.SelectEntity(selectedEntity);

      // The level label is hidden for entities at level 0.
      if (selectedEntity.Lvl == 0)
      {
        level.Hide();
      }
      else
      {
        level.Show();
      }

      this.Avatar = selectedEntity.Icon;
      var target = selectedEntity as IAttackerControllable;
      // The target panel starts from the new selection's current attack target, or is cleared for
      // entities that cannot attack. Later changes for subscribed attackers arrive through
      // OnSelectedAttackerTargetChange.
      PersistentSingleton<GUIManager>.instance.GameLayout.HudTarget.Target = target == null ? null : target.AttackTarget;

      if (selectedEntity.EntityType == EType.Hero)
      {
        // The level-up delegate moves from the previous hero to the new one, so only the selected
        // hero triggers OnSelectedHeroLevelUp.
        if (selectedHero != null)
        {
          selectedHero.LocalEntity.RemoveOnLevelUpDelegate(OnSelectedHeroLevelUp);
        }
        selectedHero = selectedEntity as IHeroControllable;
        selectedHero.LocalEntity.AddOnLevelUpDelegate(OnSelectedHeroLevelUp);
        
        this.SetEnergyType(selectedHero.SkillEnergyType);

        gold.Show();
      }
      else if (selectedHero != null)
      {
        selectedHero.LocalEntity.RemoveOnLevelUpDelegate(OnSelectedHeroLevelUp);
        selectedHero = null;
      }

      // Non-hero selections clear the mana widgets and hide gold, since those values come only
      // from a hero.
      if (selectedHero == null)
	  {
        this.ManaProgressBar.Value = 0;
        this.manaText.Text = string.Empty;
        gold.Hide();
      }

      //hudStats
      PersistentSingleton<GUIManager>.instance.GameLayout.HUDStats.SetSelectedHero(selectedHero);
      PersistentSingleton<GUIManager>.instance.GameLayout.HudConsumables.SelectHero(selectedHero);
    }
    
    private void OnSelectedAttackerTargetChange(IAttackerControllable attacker, IEntityControllable target)
    {
      PersistentSingleton<GUIManager>.instance.GameLayout.HudTarget.Target = target;
    }

    private void OnSelectedHeroLevelUp(IEntityControllable entity)
    {
      // The level-up sound and the skill plus buttons apply only when the selected hero is under
      // local input.
      if (selectedHero.IsControlledByLocalInput)
      {
        AudioManager.instance.PlayGUI(GUIAudioEventCode.HERO_LEVELUP);

        if (PersistentSingleton<GUIManager>.instance.GameLayout)
        {
          PersistentSingleton<GUIManager>.instance.GameLayout.HUDSkills.UpdateSkillPlusButtons();
        }
      }

    }

    public void OnShowStatsClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
      ToggleStats();
    }

    public void ToggleStats()
    {
      if (PersistentSingleton<GUIManager>.instance.GameLayout.HUDStats.IsVisible)
      {
        PersistentSingleton<GUIManager>.instance.GameLayout.HUDStats.Hide();
      }
      else
      {
        PersistentSingleton<GUIManager>.instance.GameLayout.HUDStats.Show();
  }
    }
}
}
