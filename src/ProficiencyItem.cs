/*
 * Shows one proficiency track: a zipper sprite that slides along the track, one used-item prefab
 * per point and three tier markers. The menu sets the level through Init, MoveNext and
 * ResetProficiency and chooses the zipper sprite with SetZipperState. Level 10 is the maximum and
 * always shows the completed sprite.
 */
using System.Collections;
using System.Linq;

using _GUI._Daikon.Menu.Profile;

using UnityEngine;

public class ProficiencyItem : MonoBehaviour
{
	/// <summary>
	/// Track layout in GUI units. At level n the zipper x is max(n-1,0)*85+39: level 3 gives 209,
	/// levels 0 and 1 both give 39, and level 10 gives 804.
	/// </summary>
	public const int zipperStep = 85;
	public const int zipperOffset = 39;
	public const int tierStep = 83;
	/// <summary>
	/// A tier marker at index t sits at 21+t*(83+2). For example, t=2 gives x=191.
	/// </summary>
	public const int tierOffset = 21;
	public const int tierSpacing = 2;

	public dfSprite tier1;
	public dfSprite tier2;
	public dfSprite tier3;
	public dfSprite zipper;
	public dfSprite zipperComplete;
	public dfSprite zipperUpgradable;
	public dfControl zippersContainer;
	public GameObject usedItemPrefab;
	public dfControl usedItemsContainer;
	public dfControl mainControl;
	public ProficiencyTooltip tooltip;

	public dfControl highlight;

	/// <summary>
	/// Points spent on this track. Callers keep it within 0 to 10 and check the cap before calling
	/// MoveNext.
	/// </summary>
	[HideInInspector]
	public int itemLevel = 0;

	void Awake()
	{
		this.highlight.IsVisible = false;
	}

	/// <summary>
	/// Sets the level and picks one of three zipper sprites: complete at 10, upgradable when points
	/// remain, plain otherwise. Each branch places the zipper for the current level.
	/// </summary>
	public void Init(int usedItemsCount, bool upgradable, int tier1, int tier2, int tier3)
	{
		this.itemLevel = usedItemsCount;

		if (this.itemLevel == 10)
		{
			this.zipper.Hide();
			this.zipperUpgradable.Hide();
			this.zipperComplete.Show();
			// Equals the formula result for level 10, 9*85+39.
			this.zippersContainer.RelativePosition = new Vector3((ProficiencyItem.zipperStep) * 9f + ProficiencyItem.zipperOffset, this.zippersContainer.RelativePosition.y, this.zippersContainer.RelativePosition.z);
		}
		else if (upgradable)
		{
			this.zipper.Hide();
			this.zipperComplete.Hide();
			this.zipperUpgradable.Show();
			this.zippersContainer.RelativePosition = new Vector3((Mathf.Max(this.itemLevel - 1, 0)) * ProficiencyItem.zipperStep + ProficiencyItem.zipperOffset, this.zippersContainer.RelativePosition.y, this.zippersContainer.RelativePosition.z);
		}
		else
		{
			this.zipperUpgradable.Hide();
			this.zipperComplete.Hide();
			this.zipper.Show();
			this.zippersContainer.RelativePosition = new Vector3((Mathf.Max(this.itemLevel - 1, 0)) * ProficiencyItem.zipperStep + ProficiencyItem.zipperOffset, this.zippersContainer.RelativePosition.y, this.zippersContainer.RelativePosition.z);
		}

		// The tier markers use absolute Position, while the zipper uses RelativePosition.
		this.tier1.Position = new Vector3(ProficiencyItem.tierOffset + (tier1 * ProficiencyItem.tierStep) + (tier1 * ProficiencyItem.tierSpacing), this.tier1.Position.y, this.tier1.Position.z);
		this.tier2.Position = new Vector3(ProficiencyItem.tierOffset + (tier2 * ProficiencyItem.tierStep) + (tier2 * ProficiencyItem.tierSpacing), this.tier2.Position.y, this.tier2.Position.z);
		this.tier3.Position = new Vector3(ProficiencyItem.tierOffset + (tier3 * ProficiencyItem.tierStep) + (tier3 * ProficiencyItem.tierSpacing), this.tier3.Position.y, this.tier3.Position.z);

		// Adds prefabs without clearing, so the container must already be empty, as after
		// ResetProficiency or Clear.
		for (int i = 0; i < usedItemsCount; i++)
		{
			this.usedItemsContainer.AddPrefab(this.usedItemPrefab);
		}

		if (this.mainControl != null)
		{
			// Removing before adding keeps the click handler subscribed once, even when Init runs
			// many times.
			this.mainControl.Click -= OnMouseClick;
			this.mainControl.Click += OnMouseClick;
		}
	}

	public void Clear()
	{
		this.usedItemsContainer.Clear();

		if (this.tooltip)
		{
			this.tooltip.Hide();
		}
	}

	/// <summary>
	/// Adds one point with its prefab and slides the zipper by one zipperStep. At level 10 it
	/// switches to the completed sprite.
	/// </summary>
	public void MoveNext()
	{
		this.itemLevel++;
		this.usedItemsContainer.AddPrefab(this.usedItemPrefab);
		this.zippersContainer.RelativePosition = new Vector3((Mathf.Max(this.itemLevel - 1, 0)) * ProficiencyItem.zipperStep + ProficiencyItem.zipperOffset, this.zippersContainer.RelativePosition.y, this.zippersContainer.RelativePosition.z);

		if (this.itemLevel == 10)
		{
			this.zipper.Hide();
			this.zipperUpgradable.Hide();
			this.zipperComplete.Show();
		}
	}

	/// <summary>
	/// A completed track keeps its sprite whatever canMove is.
	/// </summary>
	public void SetZipperState(bool canMove)
	{
		if (this.itemLevel != 10)
		{
			if (canMove)
			{
				this.zipper.Hide();
				this.zipperComplete.Hide();
				this.zipperUpgradable.Show();
			}
			else
			{
				this.zipperUpgradable.Hide();
				this.zipperComplete.Hide();
				this.zipper.Show();
			}
		}
	}	

	/// <summary>
	/// Returns to level 0 with the zipper at the start and no prefabs. The tier markers and sprites
	/// stay as they are.
	/// </summary>
	public void ResetProficiency()
	{
		this.itemLevel = 0;
		this.zippersContainer.RelativePosition = new Vector3((Mathf.Max(this.itemLevel - 1, 0)) * ProficiencyItem.zipperStep + ProficiencyItem.zipperOffset, this.zippersContainer.RelativePosition.y, this.zippersContainer.RelativePosition.z);
		this.usedItemsContainer.Clear();
	}

	void OnMouseClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		if (this.tooltip)
		{
			StartCoroutine(ShowTooltip());
		}
	}

	/// <summary>
	/// Shows the tooltip after the current frame has finished instead of inside the click handler.
	/// </summary>
	IEnumerator ShowTooltip()
	{
		yield return new WaitForEndOfFrame();
		this.tooltip.Show();
	}

	/// <summary>
	/// With pad input, the highlight follows keyboard or pad focus on the zipper container.
	/// </summary>
	void Update()
	{
		if (InputManager.InputType == InputType.Pad)
		{
			highlight.IsVisible = zippersContainer.ContainsFocus;
		}
	}
}
