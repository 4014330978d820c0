/*
 * Displays one shared tooltip for a skill or an item: name, description, cooldown, mana cost and
 * icon, placed next to a given position. Every Setup overload ends in the four-argument Setup,
 * which fills the labels, shows the tooltip and starts the Scroll coroutine. Hide stops that
 * coroutine and raises onHide. The Skill overloads find the skill's index on the selected hero,
 * and for indexes 0 to 2 they pass that hero's three customization values to skill.ToString. The
 * static instance field holds the last tooltip that ran Awake.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Assets._Skins;
using Assets._Common;

namespace _GUI._Daikon.HUD {
    public class HUDSkillTooltip : HUDElement {

        /// <summary>
        /// Skill tooltips subtract this from the anchor x, so -0.5 moves them 0.5 world units to
        /// the right.
        /// </summary>
        private const float xSkillOffset = -0.5f;
        private const float xConsumableOffset = 0;

        #region Fields
        /// <summary>
        /// This is the number of seconds Scroll waits before checking input and starting to scroll.
        /// </summary>
        float scrollDelay = 2f;
        /// <summary>
        /// Scroll waits 1/scrollSpeed seconds per 0.5 step, so 200 asks for 200 steps a second. A
        /// WaitForSeconds yield resumes at most once per frame, so the real speed is limited by the
        /// frame rate.
        /// </summary>
        public float scrollSpeed = 200f;

        public Action<HUDSkillTooltip> onHide;
        public Action<HUDSkillTooltip> onShow;

        public dfRichTextLabel description;
        public dfTextureSprite icon;
        public dfLabel name;
        public dfLabel manaLabel;
        public dfLabel cooldownLabel;
        public dfSprite manaIcon;

        public dfTextureSprite tutorialBcgSupport;

        public Color32 defaultColor = Color.white;
        public Color32 whiteColor = Color.white;
        public Color32 redColor = Color.red;
        public Color32 greenColor = Color.green;
        public Color32 yellowColor = Color.yellow;
        public Color32 blueColor = Color.blue;
        public Color32 purpleColor = Color.blue;
        public Color32 blackColor = Color.black;
        public Color32 grayColor = Color.gray;
        public Color32 orangeColor = Color.yellow;

        /// <summary>
        /// Awake sets this, so the most recent tooltip wins. OnDestroy clears it.
        /// </summary>
        public static HUDSkillTooltip instance;
        #endregion Fields

        #region Protected Instance Methods

        protected override void Awake() {
            base.Awake();
            Hide();
            instance = this;
        }
        #endregion Protected Instance Methods

        #region Public Instance Methods

        void OnDestroy() {
            instance = null;
        }

        public override void Hide() {
            // Unity's string overload of StopCoroutine only stops coroutines started by name,
            // which matches StartCoroutine("Scroll") in Setup.
            StopCoroutine("Scroll");
            base.Hide();
            if (onHide != null) onHide(this);
        }

        public override void Show() {
            base.Show();
            if (onShow != null) onShow(this);
        }

        /// <summary>
        /// Only skills at indexes 0, 1 and 2 get customization values. Any other index, including
        /// -1 when the skill is not found, passes null to ToString. The hero's skillCustomizations
        /// must have an entry for the index.
        /// </summary>
        public void Setup(Skill skill) {
	
			int index = GetSkillIndex(skill);
			List<int> modifications = null;
			if(index >=0 && index <=2){
				SkillCustomization[] skillCustomizations = GUIManager.instance.GameLayout.HudPlayer.SelectedHero.HeroProfileParams.skillCustomizations;
				modifications = new List<int>{(int)skillCustomizations[index].first, (int)skillCustomizations[index].second, (int)skillCustomizations[index].third};
		   	}
			
			Setup(skill.LocalizedSkillName, skill.ToString(modifications), skill.CoolDown, skill.ManaCost, skill.Icon);
        }
		
        /// <summary>
        /// Only y changes, and x and z keep their current values.
        /// </summary>
        public void SetPosition(float yPos) {
			this.transform.position = new Vector3(this.transform.position.x, yPos, this.transform.position.z);
        }
		
		public void SetPosition(Vector3 position, bool isSkillTooltip){
			
			if(isSkillTooltip){
				this.transform.position = new Vector3(position.x - xSkillOffset, position.y, this.transform.position.z); 
			}else{
				// For non-skill tooltips, PixelsToUnits times the control's pixel width gives its
				// width in world units, and the tooltip is shifted left by that amount.
				this.transform.position = new Vector3(position.x - Control.PixelsToUnits() * Control.Size.x, position.y, this.transform.position.z);
			}
			
		}

        /// <summary>
        /// This is a linear search by name that returns the first match, or -1 if the hero has no
        /// skill with that name.
        /// </summary>
        private int GetSkillIndex(Skill skill){
            for (int i = 0, count = GUIManager.instance.GameLayout.HudPlayer.SelectedHero.GetSkillCount(); i < count; i++){

                if (GUIManager.instance.GameLayout.HudPlayer.SelectedHero.GetSkill(i).name == skill.name){
                    return i;
                }
            }
            return -1;
        }

        public void Setup(string skillName, string skillDescription, float cooldown, Texture2D skillIcon) {
            // The mana label is cleared here, so the overload that takes a mana cost writes it
            // afterwards. ScrollPosition is reset so each new description starts at the top.
            manaLabel.Text = string.Empty;
            name.Text = skillName;
            description.Text = skillDescription;
            description.ScrollPosition = Vector2.zero;
            icon.Texture = skillIcon;
			
            cooldownLabel.Text = cooldown.ToString();
            Show();
            StartCoroutine("Scroll");
        }

        /// <summary>
        /// After the delay, the tooltip hides if there is no touch and the left mouse button is not
        /// held. Otherwise it scrolls down 0.5 per step with no end, until Hide stops the
        /// coroutine.
        /// </summary>
        IEnumerator Scroll() {
            yield return new WaitForSeconds(scrollDelay);
			
			//if mouse button up or no finger pointer then hide skill tooltip and do not start scrolling
			if (Input.touchCount == 0 && !Input.GetMouseButton(0)){
				Hide();
				yield break;
			}
			
            while (true) {
                yield return new WaitForSeconds((1f / scrollSpeed));
                description.ScrollPosition = new Vector2(description.ScrollPosition.x, description.ScrollPosition.y + 0.5f);
            }
        }

        public void Setup(string skillName, string skillDescription, float cooldown, float manaCost, Texture2D skillIcon) {
            Setup(skillName, skillDescription, cooldown, skillIcon);
            // This must follow the inner Setup, because that call empties manaLabel.
            manaLabel.Text = manaCost.ToString();
        }

        /// <summary>
        /// This writes an opening span tag with the color as uppercase hex RGB, leaving out alpha.
        /// Example: Color32(224, 25, 18) gives color:#E01912.
        /// </summary>
        private void AppendColorStyleToStringBulderFromColor(Color32 color, StringBuilder sb) {
            sb.Append("<span style=\"color:#");
            sb.Append(color.r.ToString("X2"));
            sb.Append(color.g.ToString("X2"));
            sb.Append(color.b.ToString("X2"));
            sb.Append("\">");
        }

        /// <summary>
        /// Each known tag returns its matching field, and any other string falls back to
        /// defaultColor.
        /// </summary>
        private Color32 ReturnColorFromString(string colorString) {
            if (colorString == "#default") return defaultColor;
            if (colorString == "#red") return redColor;
            if (colorString == "#green") return greenColor;
            if (colorString == "#blue") return blueColor;
            if (colorString == "#yellow") return yellowColor;
            if (colorString == "#white") return whiteColor;
            if (colorString == "#purple") return purpleColor;
            if (colorString == "#black") return blackColor;
            if (colorString == "#gray") return grayColor;
            if (colorString == "#orange") return orangeColor;
            return defaultColor;
        }


        public void Setup(Skill skill, Vector3 position, bool skillTooltip = true){
			if(skill == null) return;

            SetPosition(position,skillTooltip);
			
			float skillCost = skill.ManaCost;
			// When a skill has no fixed mana cost, its ManaCostPerSecond expression is evaluated
			// with the skill's InterpreterData, and that value is displayed instead.
			if (skill.ManaCost <= 0){
				string expression = skill.GetScriptableValue(SkillDescriptionStatisticType.ManaCostPerSecond);
				skillCost = SkillManager.Interpreter.Calculate(expression, skill.InterpreterData);
			}
			
			int index = GetSkillIndex(skill);

            List<int> modifications = null;
            if (index >= 0 && index <= 2) {
                SkillCustomization[] skillCustomizations = GUIManager.instance.GameLayout.HudPlayer.SelectedHero.HeroProfileParams.skillCustomizations;
                modifications = new List<int> { (int)skillCustomizations[index].first, (int)skillCustomizations[index].second, (int)skillCustomizations[index].third };
            }

            Setup(skill.LocalizedSkillName, skill.ToString(modifications), skill.CoolDown, skillCost, skill.Icon);
			// The mana icon is tinted from the selected hero's energy type after Setup, so every
			// skill tooltip carries that hero's color.
			manaIcon.Color = EnergyColors.GetColor32(GUIManager.instance.GameLayout.HudPlayer.SelectedHero.SkillEnergyType, 1.2f);
        }
        #endregion Public Instance Methods

        /// <summary>
        /// Items have no mana cost, so manaLabel stays empty from the inner Setup, but the mana
        /// icon is still tinted.
        /// </summary>
        public void Setup(Assets._Inventory.New.Item item, Vector3 position, bool skillTooltip = true) {
            if (item == null) return;
            SetPosition(position, skillTooltip);
            Setup(item.Name, item.Description, item.Cooldown, item.Icon);
            manaIcon.Color = EnergyColors.GetColor32(GUIManager.instance.GameLayout.HudPlayer.SelectedHero.SkillEnergyType, 1.2f);
        }
    }
}
