/*
 * Shows the current target's portrait and life, and for heroes also mana, level, kills and deaths.
 * Setting Target hides the panel for null or for conquest points; otherwise it shows the panel,
 * seeds the bars and labels, and toggles the hero-only widgets. Update then polls the target each
 * frame and rewrites text only when values change. Bars ease toward new values through the HP and
 * MP setters.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
	public class HUDTarget : HUDElement
	{
	
	  public dfTextureSprite avatar;
		public dfProgressBar HPProgressBar;
		public dfProgressBar ManaProgressBar;

		public dfLabel manaText;
		public dfLabel hpText;
		public dfLabel level;
		public dfLabel killsLabel;
		public dfLabel deathsLabel;
		
    
    private IEntityControllable targetEntity;

    private bool _hideEnergyBar;

    /// <summary>
    /// Last shown kill and death counts, compared in Update so that the labels change only when the
    /// score does.
    /// </summary>
    private int kills = 0;
    private int deaths = 0;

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

    public string Level
    {
      get { return level.Text; }
      set {  level.Text = value; }
    }

    private float maxHP;
    private float maxMP;

    public IEntityControllable Target
    {
      get {return targetEntity;}
      set
      {
        targetEntity = value;

	      if (value == null)
	      {
          if (IsVisible)
          {
	          Hide();
          }
	      }
	      else
	      {
	        // Conquest points are stored as the target but the panel is hidden for them.
	        if (targetEntity.EntityType == EType.ConquestPoint)
	        {
	          if (IsVisible) Hide();
	          return;
	        }
	        Show();
	        float value2;
	        value2 = ((float)targetEntity.Life / (float)targetEntity.MaxLife);
          HP = value2;

          this.Avatar = targetEntity.Icon;

	        if (targetEntity.EntityType == EType.Hero)
	        {
	          // Hero-type targets are read through the concrete Hero class for mana, energy type
	          // and score.
	          Hero hero = (Hero)targetEntity;

            ManaProgressBar.ProgressColor = EnergyColors.GetColor32(hero.SkillEnergyType);
	          var newmana = 0f;

	          // Mana counts only when the maximum exceeds 10; otherwise the bar eases toward 0.
	          if (hero.MaxMana > 10)
            { 
              newmana = hero.Mana / hero.MaxMana;
            }

          // The eased setter moves only part of the way here, and Update continues the approach on
          // later frames.
          MP = newmana;

          killsLabel.IsVisible = true;
          deathsLabel.IsVisible = true;
          level.IsVisible = true;
          ManaProgressBar.IsVisible = true;
          manaText.IsVisible = true;

	          kills = hero.Score.Kills;
	          deaths = hero.Score.Deaths;
	          killsLabel.Text = kills.ToString();
	          deathsLabel.Text = deaths.ToString();
        }
	        else
	        {
            killsLabel.IsVisible = false;
            deathsLabel.IsVisible = false;
            level.IsVisible = false;
            ManaProgressBar.IsVisible = false;
            manaText.IsVisible = false;
          }
          

	      }
	    }
    }

	  private void Update()
    {
      if (targetEntity == null) return;

      float value2;
      value2 = ((float)targetEntity.Life / (float)targetEntity.MaxLife);

      // Because HP eases, the difference stays above 0.0005 until the bar nearly reaches the
      // ratio, so the life text is rewritten every frame during that approach.
      if (Mathf.Abs(HP - value2) > 0.0005f || Mathf.Abs(maxHP - targetEntity.MaxLife) > 0.1f)
      {
        HP = value2;
        hpText.Text = Mathf.FloorToInt(targetEntity.Life) + "/" + Mathf.FloorToInt(targetEntity.MaxLife);
      }
      // Non-hero targets update only their life; their hero widgets were hidden by the Target
      // setter.
      if (targetEntity.EntityType == EType.Hero)
      {
        Hero hero = (Hero)targetEntity;
        var newmana = 0f;
        if (hero.MaxMana > 10)
          newmana = hero.Mana / hero.MaxMana;

        // Mana text changes only while the bar is still moving; for example, a hero at 30 of 100
        // mana targets 0.3.
        if (Mathf.Abs(MP - newmana) > 0.0005f)
        {
          MP = newmana;

          if (hero.MaxMana > 10)
          {

            manaText.Text = Mathf.FloorToInt(hero.Mana) + "/" + Mathf.FloorToInt(hero.MaxMana);
          }
          else
          {
            manaText.Text = string.Empty;
          }
        }
        // The level is compared as text, so the label is rewritten only when the level number
        // changes.
        if(Level != targetEntity.Lvl.ToString())
        {
          Level = targetEntity.Lvl.ToString();
        }

        if(kills != hero.Score.Kills)
        {
          kills = hero.Score.Kills;
          killsLabel.Text = kills.ToString();
        }

   
          if (deaths != hero.Score.Deaths)
          {
            deaths = hero.Score.Deaths;
            deathsLabel.Text = deaths.ToString();
          }

      }

    }
}
}
