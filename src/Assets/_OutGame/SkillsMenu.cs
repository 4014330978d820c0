/*
 * Runs the lobby page that shows a hero's four skills and lets the player spread a point budget
 * over three customization sliders for each of the first three skills. InitWithHeroInitValues
 * loads skill data by name and takes the hero's SkillUpgrades list. SetSkill, called from the
 * splices, fills the title, description and value labels for one skill and syncs the sliders from
 * the stored upgrades. The three slider handlers clamp each change against the tier rules and
 * pointsToSpend, write the integer result back into skillUpgrades, and set skillsChanged.
 * SaveSkillsUpgrades sends the upgrades to the hero only if something changed. The fourth skill
 * has no sliders and shows plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using Assets._Common;
using Assets._Manager;

using _GUI._Daikon.Core;
using _GUI._Daikon.Menu.Profile;

using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Threading;

namespace Assets._OutGame
{
    public class SkillsMenu : UICharacterMenuPage
    {
        public dfControl Book;
        public dfControl SkillsInBook;

        public List<SkillSplice> skillsSplices;
        public dfRichTextLabel skillDescription;
        public dfLabel SkillName;

        public dfControl HeroViewPanel;
        /// <summary>
        /// The four skills in splice order, loaded from the hero's skill1 to skill4 names. Index 3
        /// is the slider-less skill.
        /// </summary>
        List<SkillData> skills;
 
        public List<dfLabel> skillsCustomizationDescriptions;
        public List<dfLabel> skillCustomization1ContainerValues;
        public List<dfLabel> skillCustomization2ContainerValues;
        public List<dfLabel> skillCustomization3ContainerValues;

        public List<dfControl> skillBarCovers;
        public List<dfControl> padlocks;
        public List<dfControl> wolfHeadsSliders;

        public List<dfSlider> skillSliders;
        public List<dfControl> skillHighlights;
        public dfLabel pointsLabel;
        public dfPanel SlidersContainer;

        /// <summary>
        /// Total points the three sliders of one skill may sum to. Show sets it to 6, or to 7 when
        /// LockedSkillProficiencyTier is 3.
        /// </summary>
        int pointsToSpend = 6;

        /// <summary>
        /// Index of the skill shown, from 0 to 3. It also selects which entry of skillUpgrades the
        /// sliders read and write.
        /// </summary>
        int currentSkill;
        Hero hero;
        /// <summary>
        /// Set by any slider that changes a stored value, and cleared by the save callback, so
        /// saves happen only after edits.
        /// </summary>
        bool skillsChanged;
        /// <summary>
        /// The hero's per-skill slider values. Each entry's Values holds the three integers that
        /// the sliders mirror.
        /// </summary>
        List<SkillUpgrade> skillUpgrades;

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

        public override void Hide()
        {
            base.Hide();
            SkillsInBook.Hide();
            Book.Hide();
        }

        public override void Show()
        {
            Book.Show();

            if (hero != null)
            {
                // The budget is recomputed only once a hero has been loaded. Before that, the
                // field keeps its default of 6.
                pointsToSpend = hero.LockedSkillProficiencyTier == 3 ? 7 : 6;
                SetPointsLabel();
            }

            SkillsInBook.Show();
            HeroViewPanel.Show();
            InitSliders();
            base.Show();

            for (int i = 0; i < skillHighlights.Count; i++)
            {
                skillHighlights[i].IsVisible = false;
            }
        }

        public override void InitWithHeroInitValues(Hero hero)
        {
            base.InitWithHeroInitValues(hero);

            skillsChanged = false;

            skills = new List<SkillData>();
            skills.Add(PersistentSingleton<InitDataManager>.instance.GetSkillByName(hero.HeroInitDataValues.skill1));
            skills.Add(PersistentSingleton<InitDataManager>.instance.GetSkillByName(hero.HeroInitDataValues.skill2));
            skills.Add(PersistentSingleton<InitDataManager>.instance.GetSkillByName(hero.HeroInitDataValues.skill3));
            skills.Add(PersistentSingleton<InitDataManager>.instance.GetSkillByName(hero.HeroInitDataValues.skill4));

            // Each splice learns its owner and index so that selecting it can call SetSkill with
            // its position.
            for (int i = 0; i < 4; i++)
            {
                skillsSplices[i].SkillsMenu = this;
                skillsSplices[i].SplicePosition = i;
                skillsSplices[i].Icon.Texture = skills[i].Icon;
            }
            skillsSplices[0].Activate();
            skillsSplices[1].Deactivate();
            skillsSplices[2].Deactivate();
            skillsSplices[3].Deactivate();

            this.hero = hero;

            skillUpgrades = hero.SkillUpgrades;
            // Only logged here. The slider handlers and SetDescription index skillUpgrades without
            // further checks.
            if (skillUpgrades == null)
            {
                Debug.LogError("SkillUpgrades is null");
            }
            else if (skillUpgrades.Count < 3)
            {
                Debug.LogError("skillUpgrades count < 3");
            }

            foreach (var skillSlider in skillSliders)
            {
                skillSlider.Thumb.Hide();
            }
            SetSkill(0);
        }

        /// <summary>
        /// Selecting a skill deactivates every other splice. It then writes the heading, with a
        /// localized PASSIVE prefix for passive skills, and resets the description scroll to the
        /// top.
        /// </summary>
        public void SetSkill(int position)
        {
            currentSkill = position;
            for (int i = 0; i < 4; i++)
            {
                if (i != position)
                {
                    skillsSplices[i].Deactivate();
                }
            }

            var skill = skills[position];
            if (skill.type == SkillType.Passive)
            {
                SkillName.Text = LanguageManager.GetLocalizedString(LocalizationKey.PASSIVE).ToUpper() + " - " + skill.LocalizedSkillName.ToUpper();
            }
            else
            {
                SkillName.Text = skill.LocalizedSkillName.ToUpper();
            }
            
            SetDescription(skillDescription, skill.LocalizedDescription, skill);
            skillDescription.ScrollPosition = new Vector2(0, 0);

            // The fourth skill hides the slider panel and returns before touching the
            // customization labels.
            if (position == 3)
            {
                SlidersContainer.Hide();
                return;
            }
            SlidersContainer.Show();
            // In German, uppercased text has ß replaced with SS.
            if (PersistentSingleton<LanguageManager>.instance.LanguageCode == dfLanguageCode.DE)
            {
                skillsCustomizationDescriptions[0].Text = skill.customization[0].LocalizedDescription.ToUpper().Replace("ß", "SS");
                skillsCustomizationDescriptions[1].Text = skill.customization[1].LocalizedDescription.ToUpper().Replace("ß", "SS");
                skillsCustomizationDescriptions[2].Text = skill.customization[2].LocalizedDescription.ToUpper().Replace("ß", "SS");
            }
            else
            {
                skillsCustomizationDescriptions[0].Text = skill.customization[0].LocalizedDescription.ToUpper();
                skillsCustomizationDescriptions[1].Text = skill.customization[1].LocalizedDescription.ToUpper();
                skillsCustomizationDescriptions[2].Text = skill.customization[2].LocalizedDescription.ToUpper();
            }

            // Each customization gets five labels, one per slider step. Index 2 is the centre step
            // and reads "0". The others show (i − 2) steps of the per-step value, negated when
            // showNegatedValue is set.
            float negationFactor = skill.customization[0].showNegatedValue ? -1f : 1f;
            float finalValue = skill.customization[0].value * negationFactor;
            // A lobbyDisplayMultiplier of 0 or less is treated as 1.
            float labelMultiplier = skill.customization[0].lobbyDisplayMultiplier > 0 ? skill.customization[0].lobbyDisplayMultiplier : 1;
            for (int i = 0; i < 5; i++)
            {
                if (i != 2)
                {
                    if (skill.customization[0].isPercentage)
                    {
                        // A percentage value is shown times 100 and rounded to 2 places. For
                        // example, a value of 0.05 gives −10%, −5%, 0, 5%, 10%.
                        float percentage = (float)Math.Round(((i - 2) * finalValue * 100), 2);
                        skillCustomization1ContainerValues[i].Text = percentage + "%";
                    }
                    else
                    {
                        finalValue = (float)Math.Round(finalValue, 2);
                        // A plain value is rounded, then scaled by the multiplier, and given a
                        // localized unit. For example, a value of 0.5 with multiplier 2 and unit
                        // "s" gives −2s, −1s, 0, 1s, 2s.
                        skillCustomization1ContainerValues[i].Text = ((-2 * finalValue + i * finalValue) * labelMultiplier) + localizeUnit(skill.customization[0].unit);
                    }
                }
                else
                {
                    skillCustomization1ContainerValues[i].Text = "0";
                }
            }

            negationFactor = skill.customization[1].showNegatedValue ? -1f : 1f;
            finalValue = skill.customization[1].value * negationFactor;
            labelMultiplier = skill.customization[1].lobbyDisplayMultiplier > 0? skill.customization[1].lobbyDisplayMultiplier : 1;
            for (int i = 0; i < 5; i++)
            {
                if (i != 2)
                {
                    if (skill.customization[1].isPercentage)
                    {
                        float percentage = (float)Math.Round(((i - 2) * finalValue * 100), 2);
                        skillCustomization2ContainerValues[i].Text = percentage + "%";
                    }
                    else
                    {
                        finalValue = (float)Math.Round(finalValue, 2);
                        skillCustomization2ContainerValues[i].Text = ((-2 * finalValue + i * finalValue) * labelMultiplier) + localizeUnit(skill.customization[1].unit);
                    }
                }
                else
                {
                    skillCustomization2ContainerValues[i].Text = "0";
                }
            }

            negationFactor = skill.customization[2].showNegatedValue ? -1f : 1f;
            finalValue = skill.customization[2].value * negationFactor;
            labelMultiplier = skill.customization[2].lobbyDisplayMultiplier > 0 ? skill.customization[2].lobbyDisplayMultiplier : 1;
            for (int i = 0; i < 5; i++)
            {
                if (i != 2)
                {
                    if (skill.customization[2].isPercentage)
                    {
                        float percentage = (float)Math.Round(((i - 2) * finalValue * 100), 2);
                        skillCustomization3ContainerValues[i].Text = percentage + "%";
                    }
                    else
                    {
                        finalValue = (float)Math.Round(finalValue, 2);
                        skillCustomization3ContainerValues[i].Text = ((-2 * finalValue + i * finalValue) * labelMultiplier) + localizeUnit(skill.customization[2].unit);
                    }
                }
                else
                {
                    skillCustomization3ContainerValues[i].Text = "0";
                }
            }

            InitSliders();
        }

        /// <summary>
        /// Maps the unit codes "s" and "m" to Russian abbreviations when the language is Russian.
        /// Codes starting with KEY_ are looked up as localization keys, and any other unit is
        /// returned unchanged.
        /// </summary>
        private string localizeUnit(string unit)
        {
            if (unit == "s")
            {
                if (PersistentSingleton<LanguageManager>.instance.LanguageCode == dfLanguageCode.RU)
                    return "сек";
                return "s";
            }
            if (unit == "m")
            {
                if (PersistentSingleton<LanguageManager>.instance.LanguageCode == dfLanguageCode.RU)
                    return "м";
                return "m";
            }
            if (unit.StartsWith("KEY_"))
            {
                return LanguageManager.GetLocalizedString(unit);
            }
            return unit;
        }

        /// <summary>
        /// Handles slider 1, which is ignored while it is hidden. At tier 0, with a normal budget
        /// below 10, the slider snaps back to the stored value and its thumb is hidden, so it
        /// cannot be edited. At tier 1, the value is kept between 1 and 3, and all three sliders
        /// together may not exceed the budget. For example, with a budget of 6, the other sliders
        /// at 2 and 2, and a new value of 3, the sum is 7, so the value is set to min(3, 6 − 4) =
        /// 2. At other tiers, only the budget applies. A sound plays for accepted values.
        /// </summary>
        public void OnSkillSlider1ValueChanged(dfControl control, float value)
        {
            if (!control.IsVisible)
                return;

            if (pointsToSpend < 10 && hero.LockedSkillProficiencyTier == 0)
            {
                skillSliders[0].Value = skillUpgrades[currentSkill].Values[0];
                (control as dfSlider).Thumb.Hide();
                return;
            }

            if (hero.LockedSkillProficiencyTier == 1)
            {
                if (value < 1)
                {
                    skillSliders[0].SetValue(1f);
                }
                else if (value > 3 || value + skillSliders[1].Value + skillSliders[2].Value > pointsToSpend)
                {
                    skillSliders[0].SetValue(Mathf.Min(3f, pointsToSpend - skillSliders[1].Value - skillSliders[2].Value));
                }
                else
                {
                    AudioManager.instance.PlayGUI(GUIAudioEventCode.SKILL_CUSTOMIZATION);
                }
            }
            else if (value + skillSliders[1].Value + skillSliders[2].Value > pointsToSpend)
            {
                skillSliders[0].SetValue(pointsToSpend - skillSliders[1].Value - skillSliders[2].Value);
            }
            else
            {
                AudioManager.instance.PlayGUI(GUIAudioEventCode.SKILL_CUSTOMIZATION);
            }

            // The stored value is updated only when its integer part differs, so redundant events
            // do not mark the skills as changed.
            if (skillUpgrades[currentSkill].Values[0] != (int)skillSliders[0].Value)
            {
                skillUpgrades[currentSkill].Values[0] = (int)skillSliders[0].Value;
                skillsChanged = true;
            }

            var skill = skills[currentSkill];
            SetDescription(skillDescription, skill.lobbyDescription, skill);
            SetPointsLabel();
        }

        /// <summary>
        /// Same rules as slider 1, applied to the second customization, without the visibility
        /// check.
        /// </summary>
        public void OnSkillSlider2ValueChanged(dfControl control, float value)
        {
            if (pointsToSpend < 10 && hero.LockedSkillProficiencyTier == 0)
            {
                skillSliders[1].Value = skillUpgrades[currentSkill].Values[1];
                (control as dfSlider).Thumb.Hide();
                return;
            }

            if (hero.LockedSkillProficiencyTier == 1)
            {
                if (value < 1)
                {
                    skillSliders[1].SetValue(1f);
                }
                else if (value > 3 || value + skillSliders[0].Value + skillSliders[2].Value > pointsToSpend)
                {
                    skillSliders[1].SetValue(Mathf.Min(3f, pointsToSpend - skillSliders[0].Value - skillSliders[2].Value));
                }
                else
                {
                    AudioManager.instance.PlayGUI(GUIAudioEventCode.SKILL_CUSTOMIZATION);
                }
            }
            else if (value + skillSliders[0].Value + skillSliders[2].Value > pointsToSpend)
            {
                skillSliders[1].SetValue(pointsToSpend - skillSliders[0].Value - skillSliders[2].Value);
            }
            else
            {
                AudioManager.instance.PlayGUI(GUIAudioEventCode.SKILL_CUSTOMIZATION);
            }

            if (skillUpgrades[currentSkill].Values[1] != (int)skillSliders[1].Value)
            {
                skillUpgrades[currentSkill].Values[1] = (int)skillSliders[1].Value;
                skillsChanged = true;
            }
            var skill = skills[currentSkill];
            SetDescription(skillDescription, skill.lobbyDescription, skill); 
            SetPointsLabel();
        }

        /// <summary>
        /// Same rules as slider 1, applied to the third customization, without the visibility
        /// check.
        /// </summary>
        public void OnSkillSlider3ValueChanged(dfControl control, float value)
        {
            if (pointsToSpend < 10 && hero.LockedSkillProficiencyTier == 0)
            {
                skillSliders[2].Value = skillUpgrades[currentSkill].Values[2];
                (control as dfSlider).Thumb.Hide();
                return;
            }

            if (hero.LockedSkillProficiencyTier == 1)
            {
                if (value < 1)
                {
                    skillSliders[2].SetValue(1f);
                }
                else if (value > 3 || value + skillSliders[1].Value + skillSliders[0].Value > pointsToSpend)
                {
                    skillSliders[2].SetValue(Mathf.Min(3f, pointsToSpend - skillSliders[1].Value - skillSliders[0].Value));
                }
                else
                {
                    AudioManager.instance.PlayGUI(GUIAudioEventCode.SKILL_CUSTOMIZATION);
                }
            }
            else if (value + skillSliders[1].Value + skillSliders[0].Value > pointsToSpend)
            {
                skillSliders[2].SetValue(pointsToSpend - skillSliders[1].Value - skillSliders[0].Value);
            }
            else
            {
                AudioManager.instance.PlayGUI(GUIAudioEventCode.SKILL_CUSTOMIZATION);
            }

            if (skillUpgrades[currentSkill].Values[2] != (int)skillSliders[2].Value)
            {
                skillUpgrades[currentSkill].Values[2] = (int)skillSliders[2].Value;
                skillsChanged = true;
            }

            var skill = skills[currentSkill];
            SetDescription(skillDescription, skill.lobbyDescription, skill);
            SetPointsLabel();
        }

        /// <summary>
        /// Remaining points equal the budget minus the slider sum. For example, 6 − (2 + 2 + 1) =
        /// 1.
        /// </summary>
        private void SetPointsLabel()
        {
            pointsLabel.Text = "" + ((float)pointsToSpend - (skillSliders[0].Value + skillSliders[1].Value + skillSliders[2].Value));
        }

        /// <summary>
        /// Copies the stored upgrade values into the sliders and sizes the bar covers for the
        /// fourth skill. The budget is raised to 20 during the assignment, so any value-changed
        /// handler that runs sees a budget of 20. That is high enough to pass the sum checks and
        /// skip the tier-0 lock.
        /// </summary>
        private void InitSliders()
        {
            if (currentSkill == 3)
                return;
            var temp = pointsToSpend;
            pointsToSpend = 20;

            if (skillUpgrades == null)
            {
                Debug.LogError("Null skill upgardes");
            }
            else
            {
                skillSliders[0].Value = skillUpgrades[currentSkill].Values[0];
                skillSliders[1].Value = skillUpgrades[currentSkill].Values[1];
                skillSliders[2].Value = skillUpgrades[currentSkill].Values[2];
            }

            int width = 0;
            // The hero's Skill proficiency points are compared against the Skill tier thresholds.
            // For example, with thresholds 10 and 20 and 15 points, the second branch applies:
            // covers are 253 wide, padlocks are hidden and the heads are shown. At 10 points or
            // fewer, covers are 422 and the padlocks show. Above 20, the covers shrink to 0.
            var skill = hero.HeroDataBaseValues.Proficiencies.FirstOrDefault(p => p.Type == "Skill").Points;
            if (skill <= hero.HeroInitDataValues.proficienciesTiers.First(h => h.HeroProficiencyType == ProficiencyType.Skill).TierIndexes[0])
            {
                width = 422;
                foreach (var padlock in padlocks)
                {
                    padlock.Show();
                }
                foreach (var head in wolfHeadsSliders)
                {
                    head.Hide();
                }
            }
            else if (skill <= hero.HeroInitDataValues.proficienciesTiers.First(h => h.HeroProficiencyType == ProficiencyType.Skill).TierIndexes[1])
            {
                width = 253;
                foreach (var padlock in padlocks)
                {
                    padlock.Hide();
                }
                foreach (var head in wolfHeadsSliders)
                {
                    head.Show();
                }
            }
            else
            {
                width = 0;
                foreach (var padlock in padlocks)
                {
                    padlock.Hide();
                }
                foreach (var head in wolfHeadsSliders)
                {
                    head.Show();
                }
            }

            foreach (var skillBarCover in skillBarCovers)
            {
                skillBarCover.Width = width;
            }
            pointsToSpend = temp;
            SetPointsLabel();
        }

        /// <summary>
        /// Sends the upgrades asynchronously. skillsChanged stays set until the callback runs.
        /// </summary>
        public void SaveSkillsUpgrades()
        {
            if (skillsChanged)
                hero.SaveSkillUpgrades(OnSaveSkillsUpgradesCallback);
        }

        /// <summary>
        /// The result is expected as a boolean. A null result or false is logged. In every case the
        /// changed flag is cleared afterwards, so a failed save is not retried automatically.
        /// </summary>
        private void OnSaveSkillsUpgradesCallback(object obj, AsyncTask task)
        {
            if (obj != null)
            {
                bool res = (bool)obj;
                if (!res)
                {
                    Debug.LogError("Couldn't save skill upgrades");
                }
            }
            else
            {
                Debug.LogError("Couldn't recieve info about binding item!");
            }
            skillsChanged = false;
        }

        /// <summary>
        /// For skill index 3, the given text is shown as is and the points label is blanked. For
        /// the other skills, the text is regenerated by SkillData.ToString from the current upgrade
        /// values instead of the passed description. The scroll position is saved and restored
        /// around the text swap, so dragging a slider does not jump the view.
        /// </summary>
        void SetDescription(dfRichTextLabel label, string description, SkillData skill)
        {
            if (currentSkill >= 3)
            {
                label.Text = description;
                pointsLabel.Text = string.Empty;
                return;
            }

            SetPointsLabel();

            Vector2 scrollPosition = label.ScrollPosition;
            label.Text = skill.ToString(OutGameDisplayType.Lobby, skillUpgrades[currentSkill].Values.ToList(), defaultColor);
            label.ScrollPosition = scrollPosition;
        }

        /// <summary>
        /// Expands placeholders written as {base:base|n} in a description. Each '{' piece must
        /// split on '}' into exactly two parts; otherwise it is kept verbatim with its '{'
        /// restored. With '|', n selects the customization, and the offset is value × (slider − 2),
        /// negated when showNegatedValue is set. The bases are listed and joined by " / ". A piece
        /// without '|' just has its ':' separators turned into '/'.
        /// </summary>
        private string ReplaceSkillCustomizationData(string description, SkillData skill)
        {
            string[] descriptionData = null;
            try
            {
                string[] tempDec = description.Split('{');
                description = tempDec[0];
                for (int i = 1; i < tempDec.Length; i++)
                {
                    descriptionData = tempDec[i].Split('}');
                    if (descriptionData.Length != 2)
                    {
                        description += "{" + tempDec[i];
                        continue;
                    }

                    if (descriptionData[0].Contains("|"))
                    {
                        string desc = descriptionData[0];
                        string[] temp = desc.Split('|');
                        int customization = int.Parse(temp[1]);

                        float finalValue = skill.customization[customization].value * (skillSliders[customization].Value - 2f);
                        if (skill.customization[customization].showNegatedValue)
                        {
                            finalValue = -finalValue;
                        }

                        string[] baseValues = temp[0].Split(':');
                        for (int j = 0; j < baseValues.Length; j++)
                        {
                            if (skill.customization[customization].isPercentage)
                            {
                                if (skill.customization[customization].baseValueIsPercentage)
                                {
                                    // Percentage bases take the offset in percent points, and
                                    // results within 0.001 of zero print as 0. For example, base
                                    // 10, value 0.05 and slider 4 give 10 + 10 = 20.
                                    float value = float.Parse(baseValues[j]) + (finalValue * 100f);
                                    if (Mathf.Abs(value) < 0.001f)
                                    {
                                        value = 0;
                                    }
                                    description += value + (j + 1 != baseValues.Length ? " / " : string.Empty);
                                }
                                else
                                {
                                    // Non-percentage bases are scaled. For example, bases 10:20
                                    // with an offset of 0.1 give "11 / 22".
                                    description += (float.Parse(baseValues[j]) * (1f + finalValue)) + (j + 1 != baseValues.Length ? " / " : string.Empty);
                                }
                            }
                            else
                            {
                                description += (float.Parse(baseValues[j]) + finalValue) + (j + 1 != baseValues.Length ? " / " : string.Empty);
                            }
                        }
                        description += descriptionData[1];
                    }
                    else
                    {
                        description += descriptionData[0].Replace(":", "/");
                        description += descriptionData[1];
                    }
                }

            }
            catch (Exception e)
            {
                // A parse or index failure is logged, and a marker with the failing placeholder
                // text is appended to the text built so far.
                Debug.LogError("In description: " + skill.lobbyDescription + "\nError:\n" + e);
                if (descriptionData != null && descriptionData.Length > 0)
                {
                    description += "[Error at: " + descriptionData[0] + "]";
                }
            }
            return description;
        }

        /// <summary>
        /// Writes only an opening span with an RRGGBB hex color and no alpha. For example,
        /// (255,0,0) becomes "FF0000". The caller must close the span.
        /// </summary>
        private void AppendColorStyleToStringBulderFromColor(Color32 color, StringBuilder sb)
        {
            sb.Append("<span style=\"color:#");
            sb.Append(color.r.ToString("X2"));
            sb.Append(color.g.ToString("X2"));
            sb.Append(color.b.ToString("X2"));
            sb.Append("\">");
        }

        /// <summary>
        /// Maps "#name" tokens to the inspector-set colors. Unknown tokens fall back to
        /// defaultColor.
        /// </summary>
        private Color32 ReturnColorFromString(string colorString)
        {
            if (colorString == "#default")
                return defaultColor;
            if (colorString == "#red")
                return redColor;
            if (colorString == "#green")
                return greenColor;
            if (colorString == "#blue")
                return blueColor;
            if (colorString == "#yellow")
                return yellowColor;
            if (colorString == "#white")
                return whiteColor;
            if (colorString == "#purple")
                return purpleColor;
            if (colorString == "#black")
                return blackColor;
            if (colorString == "#gray")
                return grayColor;
            if (colorString == "#orange")
                return orangeColor;
            return defaultColor;
        }

        /// <summary>
        /// Rewrites a '/'-separated list of numbers for one customization, using the current
        /// slider. Percentage values multiply by (value × (slider − 2) + 1), so "100/200" with
        /// value 0.1 and slider 4 gives "120.00 / 240.00". Other values add value × (slider − 2).
        /// Each result is printed with two decimals.
        /// </summary>
        private void ComputeCustomization(StringBuilder sb, int customization, string description)
        {
            var skillUpgrade = skillUpgrades[customization];
            var customizationData = skills[currentSkill].customization[customization];
            string[] values = description.Split('/');

            if (customizationData.isPercentage)
            {
                float initValue = (float)Math.Round(customizationData.value, 2);
                for (int i = 0; i < values.Length; i++)
                {
                    float value = float.Parse(values[i]);
                    value = value * (initValue * (skillSliders[customization].Value - 2f) + 1f);
                    sb.Append(value.ToString("0.00"));
                    if (i < values.Length - 1)
                        sb.Append(" / ");
                }
            }
            else
            {
                float initValue = (float)Math.Round(customizationData.value, 2);
                for (int i = 0; i < values.Length; i++)
                {
                    float value = float.Parse(values[i]);
                    value = value + (initValue * (skillSliders[customization].Value - 2f));
                    sb.Append(value.ToString("0.00"));
                    if (i < values.Length - 1)
                        sb.Append(" / ");
                }
            }
        }

        public void OnResetButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            Reset();
        }

        /// <summary>
        /// Puts all three sliders back to the centre step, 2, for the visible first three skills
        /// only. The budget is raised to 20 during the assignment, like in InitSliders. With a
        /// budget of 6, the label then reads 0.
        /// </summary>
        public void Reset()
        {
            if (!IsVisible || currentSkill > 2)
                return;

            int temp = pointsToSpend;
            pointsToSpend = 20;

            skillSliders[0].Value = 2f;
            skillSliders[1].Value = 2f;
            skillSliders[2].Value = 2f;

            pointsToSpend = temp;
            pointsLabel.Text = "" + ((float)pointsToSpend - (skillSliders[0].Value + skillSliders[1].Value + skillSliders[2].Value));
        }
    }
}
