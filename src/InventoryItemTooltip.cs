/*
 * Fills and positions an item tooltip panel for two item models: a server Item shown beside a
 * dragged inventory slot, and an EquipmentItem shown at an optional fixed position. Each Show
 * starts a coroutine that waits for the end of the frame and shows the full-screen shadow with its
 * click hooked. It then fills the icon, name, weight or hero line, description and tier labels,
 * reparents the panel and shows it. Clicking the shadow or using the mini friends menu calls Hide,
 * which hides the panel and shadow and unhooks the click. The public static helpers build
 * rich-text stat lists from statistics and item modifiers and need no tooltip instance.
 */
using UnityEngine;
using System.Collections;
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;

public class InventoryItemTooltip : MonoBehaviour {
   
   public dfLabel labelTier;
   public dfLabel labelWeight;
   public dfLabel labelName;
   public dfRichTextLabel description;
   public dfLabel labelIncompatible;
   public dfTextureSprite iconTexture;
   /// <summary>
   /// Shared by every tooltip instance; each Show for a server Item overwrites the 1.5 default with
   /// the multiplier held by InitDataManager.
   /// </summary>
   public static float rarityMultiplier = 1.5f;
   /// <summary>
   /// Backdrop shown with the tooltip; its Click hides the tooltip, and in the EquipmentItem path
   /// its parent also becomes the tooltip's parent.
   /// </summary>
   public dfSprite fullScreenShadow;

   /// <summary>
   /// The dfControl on this GameObject, cached in Awake; every show, hide, reparent and position
   /// change goes through it.
   /// </summary>
   private dfControl control;

   private static Color SetTierColor;
   private static Color GoldTierColor;
   private static Color SilverTierColor;
   private static Color SteelTierColor;

   /// <summary>
   /// Found lazily with FindObjectOfType on the first show; in the Item path its Control is the
   /// common parent for the tooltip and the dragged slot.
   /// </summary>
   private InventoryCommonDrag dragParentControl;
   private bool isActive = false;

   /// <summary>
   /// Runs before Start and before any Show, so control is set by the time a coroutine uses it.
   /// </summary>
   private void Awake() {

      if (control == null) {
         control = GetComponent<dfControl>();
      }

   }

   private void Start() {
      SetTierColor = Singleton<UIColors>.instance.SetTierTopColor;
      GoldTierColor = Singleton<UIColors>.instance.GoldTierTopColor;
      SilverTierColor = Singleton<UIColors>.instance.SilverTierTopColor;
      SteelTierColor = Singleton<UIColors>.instance.SteelTierTopColor;

      // Any interaction with the mini friends menu hides this tooltip; OnDestroy removes the
      // handler again.
      UIMiniFriendsMenu.instance.OnMiniFriendsMenuInteraction += FriendsMenuInteraction;
   }

   /// <summary>
   /// Filling happens later in the coroutine, so the labels still hold the previous item's text
   /// when this returns.
   /// </summary>
   public void Show(Galmetec.ServerEngine.Client.Model.Item item, InventoryDragableItem dragableItem, EnergyType energyType = EnergyType.Mana) {
      StartCoroutine(SetActive(item, dragableItem, energyType));
      rarityMultiplier = PersistentSingleton<InitDataManager>.instance.itemRarityStatsMultiplier;
   }

   void FriendsMenuInteraction() {
      Hide();
   }

   /// <summary>
   /// A null position leaves the panel where it last was.
   /// </summary>
   public void Show(EquipmentItem item, Vector3? posiiton, EnergyType energyType = EnergyType.Mana) {
      StartCoroutine(SetActive(item, posiiton, energyType));
   }

   /// <summary>
   /// Fills the panel for an EquipmentItem and places it under the shadow's parent instead of the
   /// drag parent.
   /// </summary>
   private IEnumerator SetActive(EquipmentItem item, Vector3? posiiton, EnergyType energyType = EnergyType.Mana) {
      // The setup runs at the end of the current frame, not inside the Show call.
      yield return new WaitForEndOfFrame();
      fullScreenShadow.Show();
      // Each show adds one handler and Hide removes one, so show and hide calls are expected to
      // alternate.
      fullScreenShadow.Click += ShadowClick;

      if (dragParentControl == null) {
         dragParentControl = FindObjectOfType<InventoryCommonDrag>();
      }

      SetUpTextureIcon(item);

      SetItemName(item, labelName);

      if (labelWeight != null) {
         // Items without a hero show a type word or weight class; hero items show the hero's name,
         // and if the hero is unknown the label keeps its old text and only a log line is written.
         if (string.IsNullOrEmpty(item.HeroDefId)) {
            if (item.ItemType == EquipmentItemType.Bomb) {
               labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString("Bomb");
            } else if (item.ItemType == EquipmentItemType.Potion) {
               labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString("Potion");
            } else {
               switch (item.ItemWeight) {
                  case EquipmentItemWeight.None:
                     labelWeight.Text = string.Empty;
                     break;
                  case EquipmentItemWeight.Hard:
                     labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_HEAVY);
                     break;
                  case EquipmentItemWeight.Light:
                     labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_LIGHT);
                     break;
                  case EquipmentItemWeight.Medium:
                     labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_MEDIUM);
                     break;
                  case EquipmentItemWeight.LightNMedium:
                     labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_LIGHT_N_MEDIUM);
                     break;
                  case EquipmentItemWeight.MediumNHard:
                     labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_MEDIUM_N_HEAVY);
                     break;
                  default:
                     labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(item.ItemWeight.ToString());
                     break;
               }
            }
         } else {
            var hero = PersistentSingleton<InitDataManager>.instance.GetHeroInitValuesByName(item.HeroDefId);
            if (hero != null) {
               labelWeight.Text = hero.LocalizedEntityName;
            } else {
               Debug.Log("There is no character with DefId = " + item.HeroDefId);
            }
         }
      }

      // Black text with green and red values, with the outline colour and size of 1 placed inside
      // the description span style.
      SetItemDescription(item, description, energyType, "black", "green", "red", "B39567", 1);

      // A Tier2 item tied to a hero shows the TIER3 text, the same as a real Tier3 item.
      if (labelTier != null) {
         switch (item.ProficiencyTier) {
            case EquipmentItemProficiencyTier.Tier0:
               labelTier.Text = string.Empty;
               break;
            case EquipmentItemProficiencyTier.Tier1:
               labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER1);
               break;
            case EquipmentItemProficiencyTier.Tier2:
               if (item.HeroDefId.IsEmptyOrNull()) {
                  labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER2);
               } else {
                  labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER3);
               }
               break;
            case EquipmentItemProficiencyTier.Tier3:
               labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER3);
               break;
         }
      }

      var fullScreenParent = fullScreenShadow.Parent;
      var conotrolParent = control.Parent;

      // Moving the panel under the shadow's parent and bringing it to front keeps it drawn above
      // the shadow.
      if (conotrolParent != fullScreenParent) {
         conotrolParent.RemoveControl(control, false);
         fullScreenParent.AddControl(control);

         control.BringToFront();
      }

      if (posiiton.HasValue) {
         control.Position = posiiton.Value;
      }

      control.Show();

      // This path has no compatibility data, so the warning is always hidden.
      if (labelIncompatible != null) {
         labelIncompatible.IsVisible = false;
      }

      isActive = true;
   }

   /// <summary>
   /// Fills the panel for a server Item and centres it on the dragged slot inside the drag parent.
   /// </summary>
   private IEnumerator SetActive(Galmetec.ServerEngine.Client.Model.Item item, InventoryDragableItem dragableItem, EnergyType energyType = EnergyType.Mana) {
      yield return new WaitForEndOfFrame();
      fullScreenShadow.Show();
      fullScreenShadow.Click += ShadowClick;

      if (dragParentControl == null) {
         dragParentControl = FindObjectOfType<InventoryCommonDrag>();
      }

      SetUpTextureIcon(item);

      SetItemName(item, labelName);
      // Name and tier labels take their gradient colours from the item through UIColors.
      Singleton<UIColors>.instance.SetUpLabelGradient(item, labelName);
      Singleton<UIColors>.instance.SetUpLabelGradient(item, labelTier);
      if (string.IsNullOrEmpty(item.HeroDefId)) {
         if(item.ItemType == EquipmentItemType.Bomb) {
            labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString( "Bomb" );
         } else if(item.ItemType == EquipmentItemType.Potion) {
            labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString( "Potion" );
         } else {
            switch (item.ItemWeight) {
               case EquipmentItemWeight.None:
                  labelWeight.Text = string.Empty;
                  break;
               case EquipmentItemWeight.Hard:
                  labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_HEAVY);
                  break;
               case EquipmentItemWeight.Light:
                  labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_LIGHT);
                  break;
               case EquipmentItemWeight.Medium:
                  labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_MEDIUM);
                  break;
               case EquipmentItemWeight.LightNMedium:
                  labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_LIGHT_N_MEDIUM);
                  break;
               case EquipmentItemWeight.MediumNHard:
                  labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_WEIGHT_MEDIUM_N_HEAVY);
                  break;
               default:
                  labelWeight.Text = Assets._Manager.LanguageManager.GetLocalizedString(item.ItemWeight.ToString());
                  break;
            }
         }
      } else {
         var hero = PersistentSingleton<InitDataManager>.instance.GetHeroInitValuesByName(item.HeroDefId);
         if (hero != null) {
            labelWeight.Text = hero.LocalizedEntityName;
         } else {
            Debug.Log("There is no character with DefId = " + item.HeroDefId);
         }
      }

      // Uses the default white text and green or red values with no outline.
      SetItemDescription(item, description, energyType);

      switch (item.ProficiencyTier) {
         case EquipmentItemProficiencyTier.Tier0:
            labelTier.Text = string.Empty;
            break;
         case EquipmentItemProficiencyTier.Tier1:
            labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER1);
            break;
         case EquipmentItemProficiencyTier.Tier2:
            if (item.HeroDefId.IsEmptyOrNull()) {
               labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER2);
            } else {
               labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER3);
            }
            break;
         case EquipmentItemProficiencyTier.Tier3:
            labelTier.Text = Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.INVENTORY_TIER3);
            break;
      }

      // The slot is moved under the drag parent for a moment so its Position is read in the same
      // coordinate space as the tooltip's.
      var dragableItemControl = dragableItem.GetComponent<dfControl>();
      var dragableItemControlParent = dragableItemControl.Parent;

      dragableItemControlParent.RemoveControl(dragableItemControl, false);
      dragParentControl.Control.AddControl(dragableItemControl);

      if (control.Parent != dragParentControl) {
         control.Parent.RemoveControl(control, false);
         dragParentControl.Control.AddControl(control);
      }

      // Centres the panel on the slot horizontally and offsets it down by half the height
      // difference; for a slot at x 300, width 100 and a tooltip width 300, x becomes 300 - 100 =
      // 200.
      control.Position = new Vector2(dragableItemControl.Position.x - (control.Width - dragableItemControl.Width) / 2
                                     , dragableItemControl.Position.y + (control.Height - dragableItemControl.Height) / 2);

      // Clamps x into 0 to MaximumSize.x minus the panel width, so the tooltip stays inside its
      // allowed area.
      if (control.Position.x < 0) {
         control.Position = new Vector2(0, control.Position.y);
      } else if (control.Position.x + control.Size.x > control.MaximumSize.x) {
         control.Position = new Vector2(control.MaximumSize.x - control.Size.x, control.Position.y);
      }

      // y values below -610 are raised to -610.
      if (control.Position.y < -610) {
         control.Position = new Vector2(control.Position.x, -610);
      }

      // Puts the slot back under its own parent once the position is computed.
      dragParentControl.Control.RemoveControl(dragableItemControl, false);
      dragableItemControlParent.AddControl(dragableItemControl);

      control.Show();

      // The incompatible warning is shown only when the dragged slot reports it is not compatible.
      labelIncompatible.IsVisible = !dragableItem.IsCompatible;

      isActive = true;
   }

   void ShadowClick(dfControl control, dfMouseEventArgs mouseEvent) {
      Hide();
   }

   /// <summary>
   /// Weapons get a 160 by 250 icon, armor 240 by 250, and every other type 240 by 240; UIColors
   /// tints the icon from the item.
   /// </summary>
   private void SetUpTextureIcon(Galmetec.ServerEngine.Client.Model.Item item) {
      iconTexture.Texture = item.Texture;
      Singleton<UIColors>.instance.SetupIconTint(item, iconTexture);

      switch (item.ItemType) {
         case EquipmentItemType.Weapon:
            iconTexture.Size = new Vector2(160, 250);
            break;
         case EquipmentItemType.Armor:
            iconTexture.Size = new Vector2(240, 250);
            break;
         default:
            iconTexture.Size = new Vector2(240, 240);
            break;
      }
   }

   /// <summary>
   /// Same sizes as the Item overload, but the tint comes from SetTint using the item's texture.
   /// </summary>
   private void SetUpTextureIcon(EquipmentItem item) {
      iconTexture.Texture = item.Texture;
      Singleton<UIColors>.instance.SetTint(iconTexture, item.Texture, item.Texture);

      switch (item.ItemType) {
         case EquipmentItemType.Weapon:
            iconTexture.Size = new Vector2(160, 250);
            break;
         case EquipmentItemType.Armor:
            iconTexture.Size = new Vector2(240, 250);
            break;
         default:
            iconTexture.Size = new Vector2(240, 240);
            break;
      }
   }

   /// <summary>
   /// Builds the name as unique prefix names, then the base name, then the suffix name; prefixes
   /// ["a","a"] both resolving to "Sharp" on "Sword" give "Sharp Sword".
   /// </summary>
   public static void SetItemName(Galmetec.ServerEngine.Client.Model.Item item, dfLabel label) {
      label.Text = item.ItemName;

      var prefix = string.Empty;

      foreach (var modifier in item.PrefixName) {
         var set = GetEquipmentItemModifier( modifier );
         // Prefix ids with no modifier, or a modifier without a name, add nothing.
         if (set == null || set.Name == null) {
            continue;
         }

         // This is a substring test, so a name already contained in the built prefix text is
         // skipped as well.
         if (prefix.Contains(set.Name)) {
            continue;
         }

         prefix = prefix + set.Name + " ";
      }

      label.Text = prefix + label.Text;

      // The suffix is appended only when its modifier is found; otherwise the name ends with the
      // base name.
      if (!string.IsNullOrEmpty(item.SuffixName)) {
         var postfix = GetEquipmentItemModifier( item.SuffixName );
         if (postfix != null) {
            label.Text = label.Text + " " + postfix.Name;
         }
      }
   }

   /// <summary>
   /// EquipmentItem names are used as already localized, with no prefix or suffix handling.
   /// </summary>
   public static void SetItemName(EquipmentItem item, dfLabel label) {
      label.Text = item.LocalizedItemName;
   }

   /// <summary>
   /// Builds the item's rich-text description: description paragraph, non-zero stats, skill text
   /// for bombs and potions, then one green line per prefix and suffix modifier.
   /// </summary>
   public static void SetItemDescription(Galmetec.ServerEngine.Client.Model.Item item, dfRichTextLabel label, EnergyType energyType = EnergyType.Mana) {
      var tooltipText = string.Empty;
      tooltipText = RichTextStatsList(item.Statistics, energyType);

      if (!item.Description.IsEmptyOrNull()) {
         // The item description is placed first, in white, inside an opened paragraph.
         tooltipText = "<p><span style=\"color:#FFFFFF\">" + item.Description + "<br/>" + tooltipText;
      }

      // Bombs and potions append their skill's lobby text; an unknown SkillId adds nothing.
      if (item.ItemType == EquipmentItemType.Bomb || item.ItemType == EquipmentItemType.Potion) {
         var skillData = PersistentSingleton<InitDataManager>.instance.GetSkillByName( item.SkillId );
         if (skillData != null) {
            tooltipText += skillData.ToString(Assets._Common.OutGameDisplayType.Lobby, item.ItemType);
         }
      }

      // Two equal, non-empty prefixes are shown as one line with the value doubled; a per-level
      // value of 3 on a Tier2 item with multiplier 1.5 shows 3 * 2 * 1.5 = 9.
      if (item.PrefixName.Count == 2 && !item.PrefixName[0].IsEmptyOrNull() && item.PrefixName[0] == item.PrefixName[1]) {
         var modifier = GetEquipmentItemModifier( item.PrefixName[0] );

         if (modifier != null) {
            var iconForStatistic = GetIconForStatistic(modifier.PerLevelStatistic.Type, energyType);
            var labelForStatistic = GetLabelForStatistic(modifier.PerLevelStatistic, energyType);
            // Only Tier2 items are scaled by the rarity multiplier; every other tier uses 1.
            var itemMultiplier = item.ProficiencyTier == EquipmentItemProficiencyTier.Tier2 ? PersistentSingleton<InitDataManager>.instance.itemRarityStatsMultiplier : 1f;

            tooltipText += "<img src=\"" + iconForStatistic + "\"/> " + labelForStatistic + ": <font color=green>" +
                           Assets._Common.Statistic.ValueToString( modifier.PerLevelStatistic.Value * 2 * itemMultiplier, 0f,
                              modifier.PerLevelStatistic.Type, Assets._Common.StatisticDisplayType.Increase,
                              modifier.PerLevelStatistic.GivesPercent || modifier.IsPercentageValue ) + "</font> " + (modifier.IsFlatValue
                                 ? string.Empty
                                 : Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.PER_LEVEL)) + "<br/>";
         }
      } else {
         // Otherwise each prefix gets its own line, and a prefix with no modifier data is logged
         // as a warning and skipped.
         foreach (var prefix in item.PrefixName) {
            var modifier = GetEquipmentItemModifier( prefix );
            if (modifier == null) {
               Debug.LogWarning("No prefix data: " + prefix);
               continue;
            }

            var iconForStatistic = GetIconForStatistic(modifier.PerLevelStatistic.Type, energyType);
            var labelForStatistic = GetLabelForStatistic(modifier.PerLevelStatistic, energyType);
            var itemMultiplier = item.ProficiencyTier == EquipmentItemProficiencyTier.Tier2 ? PersistentSingleton<InitDataManager>.instance.itemRarityStatsMultiplier : 1f;

            tooltipText += "<img src=\"" + iconForStatistic + "\"/> " + labelForStatistic + ": <font color=green>" +
                           Assets._Common.Statistic.ValueToString( modifier.PerLevelStatistic.Value * itemMultiplier, 0f,
                              modifier.PerLevelStatistic.Type, Assets._Common.StatisticDisplayType.Increase,
                              modifier.PerLevelStatistic.GivesPercent || modifier.IsPercentageValue ) + "</font> " + (modifier.IsFlatValue
                                 ? string.Empty
                                 : Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.PER_LEVEL)) + "<br/>";
         }
      }

      // A suffix with no modifier data is logged as a warning and adds no line.
      if (!string.IsNullOrEmpty(item.SuffixName)) {
         var modifier = GetEquipmentItemModifier( item.SuffixName );
         if (modifier == null) {
            Debug.LogWarning("No suffix data: " + item.SuffixName);
         } else {
            var iconForStatistic = GetIconForStatistic(modifier.PerLevelStatistic.Type, energyType);
            var labelForStatistic = GetLabelForStatistic(modifier.PerLevelStatistic, energyType);
            var itemMultiplier = item.ProficiencyTier == EquipmentItemProficiencyTier.Tier2 ? PersistentSingleton<InitDataManager>.instance.itemRarityStatsMultiplier : 1f;

            tooltipText += "<img src=\"" + iconForStatistic + "\"/> " + labelForStatistic + ": <font color=green>" +
                           Assets._Common.Statistic.ValueToString( modifier.PerLevelStatistic.Value * itemMultiplier, 0f,
                              modifier.PerLevelStatistic.Type, Assets._Common.StatisticDisplayType.Increase,
                              modifier.PerLevelStatistic.GivesPercent || modifier.IsPercentageValue ) + "</font> " + (modifier.IsFlatValue
                                 ? string.Empty
                                 : Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.PER_LEVEL)) + "<br/>";
         }
      }

      // Drops the final break so the text does not end with an empty line.
      if (tooltipText.EndsWith("<br/>", System.StringComparison.Ordinal)) {
         tooltipText = tooltipText.Substring(0, tooltipText.LastIndexOf("<br/>", System.StringComparison.Ordinal));
      }

      // Text that already starts a paragraph gets a leading space; other text also gets an opening
      // paragraph tag.
      tooltipText = (tooltipText.StartsWith("<p>", System.StringComparison.Ordinal) ? " " : " <p>") + tooltipText;

      if (tooltipText.EndsWith("</p>", System.StringComparison.Ordinal)) {
         tooltipText = tooltipText.Remove(tooltipText.Length - 5, 4);
      }

      // Every description ends with a break and a space.
      tooltipText += "<br> ";

      label.Text = tooltipText;
   }

   /// <summary>
   /// Same layout as the Item overload but without modifier lines, with caller-chosen colours and
   /// an optional outline.
   /// </summary>
   public static void SetItemDescription( EquipmentItem item, dfRichTextLabel label, EnergyType energyType,
                                          string textColor = "white", string positiveValueColor = "green",
                                          string negativeValueColor = "red", string outLineColor = "", int outlineSize = 0) {
      var tooltipText = string.Empty;
      tooltipText = RichTextStatsList(item.Statistics, energyType, textColor, positiveValueColor, negativeValueColor, outLineColor, outlineSize);
      if (!item.Description.IsEmptyOrNull()) {
         // For outline "B39567" size 1, GetOutline adds "<font outline-color:#B39567
         // outline-size:1" inside the span's style value.
         tooltipText = "<p><span style=\"color:#FFFFFF" + GetOutline(":", outLineColor, outlineSize) + " \">" + item.Description + "<br/>" + tooltipText;
      }

      if (item.ItemType == EquipmentItemType.Bomb || item.ItemType == EquipmentItemType.Potion) {
         var skillData = PersistentSingleton<InitDataManager>.instance.GetSkillByName( item.SkillId );
         if (skillData != null) {
            tooltipText += skillData.ToString(Assets._Common.OutGameDisplayType.Lobby, item.ItemType);
         }
      }

      if (tooltipText.EndsWith("<br/>", System.StringComparison.Ordinal)) {
         tooltipText = tooltipText.Substring(0, tooltipText.LastIndexOf("<br/>", System.StringComparison.Ordinal));
      }

      tooltipText = (tooltipText.StartsWith("<p>", System.StringComparison.Ordinal) ? " " : " <p>") + tooltipText;

      if (tooltipText.EndsWith("</p>", System.StringComparison.Ordinal)) {
         tooltipText = tooltipText.Remove(tooltipText.Length - 5, 4);
      }

      tooltipText += "<br> ";

      label.Text = tooltipText;
   }

   /// <summary>
   /// Returns an empty string when the colour is empty or the size is not positive; a leading "#"
   /// in the colour is removed so only one is written.
   /// </summary>
   private static string GetOutline(string valueSeparator, string outlineColor = "", int outlineSize = 0) {
      if (outlineColor.IsEmptyOrNull() || outlineSize <= 0) {
         return string.Empty;
      }

      var outlineText = string.Empty;
      outlineText += "<font outline-color" + valueSeparator + "#" + outlineColor.Replace("#", string.Empty);
      outlineText += " outline-size" + valueSeparator + outlineSize.ToString();

      return outlineText;
   }

   /// <summary>
   /// Returns the icon name for a stat; Mana and ManaRegen map to focus or stamina names for Focus
   /// and Stamina heroes, and every other stat uses its enum name.
   /// </summary>
   private static string GetIconForStatistic(Assets._Common.StatisticType statisticType, EnergyType energyType) {
      var resourceType = statisticType.ToString();
      if (statisticType == Assets._Common.StatisticType.Mana) {
         switch (energyType) {
            case EnergyType.Mana:
            case EnergyType.Leadership:
            case EnergyType.None:
            case EnergyType.Life:
            case EnergyType.Rage:
               resourceType = Assets._Common.StatisticType.Mana.ToString();
               break;
            case EnergyType.Focus:
               resourceType = "focus";
               break;
            case EnergyType.Stamina:
               resourceType = "stamina";
               break;
         }
      } else if (statisticType == Assets._Common.StatisticType.ManaRegen) {
         switch (energyType) {
            case EnergyType.Mana:
            case EnergyType.Leadership:
            case EnergyType.None:
            case EnergyType.Life:
            case EnergyType.Rage:
               resourceType = Assets._Common.StatisticType.ManaRegen.ToString();
               break;
            case EnergyType.Focus:
               resourceType = "focus-regen";
               break;
            case EnergyType.Stamina:
               resourceType = "stamina-regen";
               break;
         }
      }

      return resourceType;
   }

   private static string GetLabelForStatistic(Assets._Common.Statistic statistic, EnergyType energyType) {
      return statistic.TypeToString(energyType);
   }

   /// <summary>
   /// A null item clears the label; bombs and potions get their localized description, or the plain
   /// one if that is empty, before the stats.
   /// </summary>
   public static void SetItemDescription(EquipmentItem item, dfRichTextLabel label) {
      if (item == null) {
         label.Text = string.Empty;
         return;
      }

      label.Text = RichTextStatsList(item.Statistics, EnergyType.Mana);

      if (item.ItemType == EquipmentItemType.Bomb || item.ItemType == EquipmentItemType.Potion) {
         label.Text = (!item.LocalizedDescription.IsEmptyOrNull() ? item.LocalizedDescription : item.Description) +
                      "<br/>" + label.Text;
      }
   }

   /// <summary>
   /// Linear search of the loaded modifiers returning the first with a matching id, or null when
   /// none matches.
   /// </summary>
   public static EquipmentItemModifier GetEquipmentItemModifier( string modifierDefId ) {
      foreach (var modifier in PersistentSingleton<InitDataManager>.instance.OutGameEquipmentItemModifiers) {
         if (modifier.ModifierDefId == modifierDefId) {
            return modifier;
         }
      }
      return null;
   }

   /// <summary>
   /// Both references are checked because they may already be destroyed when this object is.
   /// </summary>
   private void OnDestroy() {
      if (UIMiniFriendsMenu.instance != null) {
         UIMiniFriendsMenu.instance.OnMiniFriendsMenuInteraction -= FriendsMenuInteraction;
      }

      if (fullScreenShadow != null) {
         fullScreenShadow.Click -= ShadowClick;
      }
   }

   /// <summary>
   /// Hides the panel and the shadow and removes the click handler added by the last show.
   /// </summary>
   public void Hide() {
      control.Hide();

      if (fullScreenShadow != null) {
         fullScreenShadow.Hide();
         fullScreenShadow.Click -= ShadowClick;
      }

      isActive = false;
   }

   public bool IsVisible {
      get { return control.IsVisible; }
   }

   /// <summary>
   /// Appends one formatted line for each StatisticType, in the order Enum.GetValues returns them;
   /// zero-valued stats add nothing, so empty statistics give an empty string.
   /// </summary>
   public static string RichTextStatsList(Assets._Common.Statistics newStatistics, EnergyType energyType = EnergyType.Mana,
                                          string textColor = "white", string positiveValueColor = "green",
                                          string negativeValueColor = "red", string outLineColor = "", int outlineSize = 0) {
      var statistic = string.Empty;

      var values = System.Enum.GetValues(typeof(Assets._Common.StatisticType));
      foreach (Assets._Common.StatisticType type in values) {
         statistic += GetFormatedStatisticString(newStatistics.GetStatistic(type), energyType, textColor, positiveValueColor, negativeValueColor, outLineColor, outlineSize);
      }

      return statistic;
   }

   /// <summary>
   /// Formats one stat line as icon, label, signed value and an optional per-level text; a value of
   /// -5 uses the negative colour, 5 the positive colour.
   /// </summary>
   private static string GetFormatedStatisticString(Assets._Common.Statistic statistic, EnergyType energyType = EnergyType.Mana,
                                                    string textColor = "white", string positiveValueColor = "green", string negativeValueColor = "red",
                                                    string outLineColor = "", int outlineSize = 0) {
      if (statistic.Value == 0) {
         return string.Empty;
      }

      return string.Format("<img src=\"{0}\"/> <font color={5}> {1}: </font><font color={4}> {2}</font> <font color={5}> {3}</font><br/>", 
         GetIconForStatistic(statistic.Type, energyType),
         statistic.TypeToString(energyType), 
         Assets._Common.Statistic.ValueToString(statistic.Value, 0f, statistic.Type, Assets._Common.StatisticDisplayType.Increase, statistic.GivesPercent),
         statistic.IsFlatValue ? string.Empty : Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.PER_LEVEL),
         statistic.Value > 0 ? positiveValueColor : negativeValueColor,
         textColor);
   }

   /// <summary>
   /// True once the description has scrolled away from the top.
   /// </summary>
   public bool ShouldGradientUpBeVisible {
      get { return description.ScrollPosition.y != 0; }
   }

   /// <summary>
   /// True until the scroll reaches content height minus view height; for content 800 high in a 300
   /// view that is 500.
   /// </summary>
   public bool ShouldGradientDownBeVisible {
      get { return description.ScrollPosition.y != (description.ContentSize - description.Size).y; }
   }
}
