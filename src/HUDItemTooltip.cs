/*
 * Shows a tooltip for an inventory item: Setup finds the matching equipment entry, fills the name
 * and description, places the panel and starts a scrolling coroutine that Hide stops.
 */
using Assets._Inventory.New;
using Assets._OutGame;
using UnityEngine;
using System.Collections;
using System.Linq;
using _GUI._Daikon.HUD;

public class HUDItemTooltip : HUDElement
{
	public dfRichTextLabel description;
	public dfTextureSprite icon;
	public dfLabel name;

	private float xOffset = 0.35f;
	private float scrollDelay = 2f;
	public float scrollSpeed = 200f;

	protected override void Awake ()
	{
		base.Awake();

		this.Hide();
	}

	public override void Hide ()
	{
		// Stopping by name works only because Setup starts the coroutine with the same string, so
		// a hidden tooltip does not keep scrolling.
		StopCoroutine("Scroll");

		base.Hide();
	}

	public void Setup(Item item, Vector3 position)
	{   
		EquipmentItem eItem = InitDataManager.instance.OutGameInventoryItems.FirstOrDefault(i => i.InGameItemId == item.Id.Value);
		
        if (eItem != null)
		    name.Text = !eItem.LocalizedItemName.IsEmptyOrNull() ? eItem.LocalizedItemName : eItem.ItemName;

        InventoryItemTooltip.SetItemDescription(eItem, description);
        
        SetPosition(position);
        Show();
        StartCoroutine("Scroll");
	}

	public void SetPosition(float yPos)
	{
		transform.position = new Vector3 (transform.position.x, yPos, transform.position.z);
	}

	public void SetPosition(Vector3 position)
	{
		// Shifts the tooltip left of the given point by xOffset and keeps its own depth.
		transform.position = new Vector3(position.x - this.xOffset, position.y, transform.position.z);
	}

	IEnumerator Scroll ()
	{
		yield return new WaitForSeconds(scrollDelay);

		// If no touch and no left mouse button is held when the delay ends, the tooltip closes
		// instead of scrolling.
		if (Input.touchCount == 0 && Input.GetMouseButton(0) == false)
		{
			Hide();
			yield break;
		}

		while (true)
		{
			// With scrollSpeed 200 the text moves 0.5 units every 0.005 s, about 100 units per
			// second, until Hide stops the coroutine.
			yield return new WaitForSeconds(1f / scrollSpeed);
            description.ScrollPosition = new Vector2(description.ScrollPosition.x, description.ScrollPosition.y + 0.5f);
        }
	}
}
