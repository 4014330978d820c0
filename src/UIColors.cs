/*
 * Holds inspector-set colors and mask textures and applies them to item UI. Label gradients are
 * chosen by the item's proficiency tier, and icon mask textures by its elemental suffix. Icon
 * tinting writes a main texture and a mask texture into two named material properties and sets the
 * sprite color. Clearing uses the item texture as its own mask, and the incompatible state drops
 * the mask and greys the sprite.
 */
using Galmetec.ServerEngine.Client.Model;
using System;
using UnityEngine;

public class UIColors : Singleton<UIColors> {

	/// <summary>
	/// Opaque grey for incompatible items, while CompatibleColor is opaque white.
	/// </summary>
	private static Color32 IncompatibleColor = new Color32(99, 99, 99, byte.MaxValue);
	private static Color32 CompatibleColor = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	public Color SetTierTopColor;
	public Color SetTierBottomColor;

	public Color GoldTierTopColor;
	public Color GoldTierBottomColor;

	public Color SilverTierTopColor;
	public Color SilverTierBottomColor;

	public Color SteelTierTopColor;
	public Color SteelTierBottomColor;

	public Color SuffixOfEarthColor;
	public Texture2D OfEarthMapTexture;

	public Color SuffixOfWaterColor;
	public Texture2D OfWaterMapTexture;

	public Color SuffixOfAirColor;
	public Texture2D OfAirMapTexture;

	public Color SuffixOfThunderColor;
	public Texture2D OfThunderMapTexture;

	public Color SuffixOfFireColor;
	public Texture2D OfFireMapTexture;

	/// <summary>
	/// Shader property names written by SetTint and SetIncompatibleTint; SetupIconTint refuses to
	/// tint when the sprite material lacks either one.
	/// </summary>
	public string MainTexturePropertyName = "_MainTex";
	public string MaskTexturePropertyName = "_Mask";

	public void SetUpLabelGradient(Item item, dfLabel label)
	{
		Color32 color = new Color32();
		Color32 bottomColor = new Color32();

		// The Color fields convert implicitly to Color32. Tier2 splits: random items, bombs and
		// potions get the gold gradient, and other Tier2 items share the set gradient with Tier3.
		// Any tier outside Tier0 to Tier3 throws.
		switch (item.ProficiencyTier)
		{
			case EquipmentItemProficiencyTier.Tier0:
				color = SteelTierTopColor;
				bottomColor = SteelTierBottomColor;
				break;
			case EquipmentItemProficiencyTier.Tier1:
				color = SilverTierTopColor;
				bottomColor = SilverTierBottomColor;
				break;
			case EquipmentItemProficiencyTier.Tier2:
				if(item.IsRandom || item.ItemType == EquipmentItemType.Bomb || item.ItemType == EquipmentItemType.Potion)
				{
					color = GoldTierTopColor;
					bottomColor = GoldTierBottomColor;
				}
				else
				{
					color = SetTierTopColor;
					bottomColor = SetTierBottomColor;
				}
				break;
			case EquipmentItemProficiencyTier.Tier3:
				color = SetTierTopColor;
				bottomColor = SetTierBottomColor;
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		label.Color = color;
		label.BottomColor = bottomColor;
	}

	public void SetupIconTint(Item item, dfTextureSprite sprite)
	{
		if (item == null || sprite == null || !sprite.Material.HasProperty(MainTexturePropertyName) || !sprite.Material.HasProperty(MaskTexturePropertyName))
		{
			Debug.LogWarning("Couldn't tint item!");
			return;
		}
		// The mask defaults to the item's own texture, so a suffix not listed below gives the same
		// result as ClearTint.
		Texture2D maskTex = item.Texture;
		switch (item.SuffixType)
		{
			case SuffixType.ofAir:
				maskTex = OfAirMapTexture;
				break;
			case SuffixType.ofEarth:
				maskTex = OfEarthMapTexture;
				break;
			case SuffixType.ofFire:
				maskTex = OfFireMapTexture;
				break;
			case SuffixType.ofThunder:
				maskTex = OfThunderMapTexture;
				break;
			case SuffixType.ofWater:
				maskTex = OfWaterMapTexture;
		break;
		}
		SetTint(sprite, item.Texture, maskTex);
	}

	public void ClearTint(Item item, dfTextureSprite sprite)
	{
		SetTint(sprite, item.Texture, item.Texture);
	}

	public void SetIncompatibleTint(Item item, dfTextureSprite sprite)
	{
		// Unlike SetTint, this clears the mask texture and applies the grey IncompatibleColor
		// instead of white.
		sprite.Material.SetTexture(MainTexturePropertyName, item.Texture);
		sprite.Material.SetTexture(MaskTexturePropertyName, null);
		sprite.Color = IncompatibleColor;
	}

	public void SetTint(dfTextureSprite sprite, Texture mainTexture, Texture maskTexture)
	{
		sprite.Material.SetTexture(MainTexturePropertyName, mainTexture);
        sprite.Material.SetTexture(MaskTexturePropertyName, maskTexture);
		sprite.Color = CompatibleColor;
	}

	public void SetCompatibilityTint(Item item, bool isCompatible, dfTextureSprite sprite)
	{
		if (isCompatible)
			ClearTint(item, sprite);
		else
			SetIncompatibleTint(item, sprite);
	}
}
