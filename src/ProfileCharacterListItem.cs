/*
 * Drives one hero tile in the profile character list. Init fills the icon, short name, level and
 * XP ring from an out-game hero. UpdateAvailbility then greys the tile out or restores it, and the
 * style checks let a filter sort the hero into caster, ranged or melee. Under pad input the tile
 * also gets a focus-driven section control and a golden background that follows focus.
 */
using System;
using _GUI._Daikon.Core;
using Assets._OutGame;
using UnityEngine;

public class ProfileCharacterListItem : UIElement
{
    
    public dfTextureSprite AvatarIcon;
    public dfSprite Blood;
    public dfLabel CharacterName;
    public dfLabel Label;
    public dfSprite SilverBackground;
    public dfRadialSprite XPRadial;
    private HeroInitValues hero;
    public dfButton characterButton;
    private Assets._OutGame.Hero outGameHero;
    public dfSprite rotationBadge;
    private bool _isAvailable;
    private bool _isInRotation;
    public UnityEngine.Material grayMaterial;
    public dfTextureSprite GoldenBackground;
    public ParticleSystem glowParticles;
    public bool IsAvailable {
        get {
            return _isAvailable;
        }
    }
    
    public Assets._OutGame.Hero OutGameHero {
        get {
            return outGameHero;
        }
    }
    public void Init(Assets._OutGame.Hero hero)
    {
        outGameHero = hero;
        AvatarIcon.Texture = TextureManager.instance.GetIconForEntity(hero.HeroInitDataValues.codeName);
        // Random.Range with int arguments excludes the upper bound, so the splatter gets a
        // whole-degree rotation from 0 to 359.
        float rot = UnityEngine.Random.Range(0, 360);
        Blood.transform.Rotate(0f, 0f, rot);
        // Only the text before the first space of the localized name is shown; Show repeats this.
        CharacterName.Text = hero.HeroInitDataValues.LocalizedEntityName.Split(new char[]{' '})[0];
        this.hero = hero.HeroInitDataValues;
        if(hero.HeroDataBaseValues == null)
        {
            Debug.Log("Null heroDatabaseValues");
        }
        else {
            Label.Text = hero.HeroDataBaseValues.Level.ToString();
        }
        if (hero.HeroDataBaseValues != null)
        {
            // Progress maps onto a quarter of the ring starting at 0.67: 0% gives 0.67, 40% gives
            // 0.77 and 100% gives 0.92.
            XPRadial.FillAmount = 0.67f + hero.HeroDataBaseValues.NextLevelProgressPercentage / 100f / 4f;
        }
        else
        {
            Debug.LogWarning("No HeroDataBaseValues - next level progress precentage!");
            XPRadial.FillAmount = 0;
        }

        _isInRotation = ServiceManager.IsHeroInRotation(hero);
        rotationBadge.IsVisible = _isInRotation;
        if (InputManager.InputType == InputType.Pad)
        {
            UISectionControl uiSectionControl = this.gameObject.AddComponent<UISectionControl>();
            uiSectionControl.FocusOnMouseEnter = true;
            uiSectionControl.selectAction = ControlAction.Focus;
            uiSectionControl.confirmAction = ControlAction.Click;
        }
    }

    void Update()
    {
        if (InputManager.InputType == InputType.Pad) {
            GoldenBackground.IsVisible = this.Control.ContainsFocus;
        }
    }

    public void UpdateAvailbility() {
        // Availability only ever turns on in this method: a hero in rotation is available, and
        // once the flag is set it is kept on later calls without rechecking the profile.
        _isAvailable |= _isInRotation;
        if (!_isAvailable) {
            // Otherwise the hero counts as available only if the user's profile holds an unlocked
            // character whose DefId equals the hero's entityName.
            var characterData = ServiceManager.OutGameUserProfile.Characters.Find(p => p.DefId == this.hero.entityName);
            _isAvailable = characterData != null && characterData.IsUnlocked;
        }
        if (!_isAvailable)
        {
            SilverBackground.Color = new Color32(128,128,128,255);
            AvatarIcon.Color = new Color32(128,128,128,255);
            AvatarIcon.Material = grayMaterial;
        }
        else
        {
            AvatarIcon.Color = Color.white;
            SilverBackground.Color = Color.white;
            AvatarIcon.Material = null;
        }
    }
        
    public bool IsHeroUsingPower() {
        return this.hero.style == HeroStyle.Caster;
    }
        
    /// <summary>
    /// Melee is the fallback: any style other than Caster or Ranger counts as melee.
    /// </summary>
    public bool IsHeroMelee() {
        return !IsHeroUsingPower() && !IsHeroRange();
    }

    public bool IsHeroRange() {
        return this.hero.style == HeroStyle.Ranger;
    }

    public override void Show() {
        CharacterName.Text = this.outGameHero.HeroInitDataValues.LocalizedEntityName.Split(new char[]{' '})[0];
        base.Show();
        // Glow particles are switched off both when the tile is shown and when it is hidden.
        glowParticles.gameObject.SetActive(false);
    }
    
    public override void Hide() {
        base.Hide();
        glowParticles.gameObject.SetActive(false);
    }
}
