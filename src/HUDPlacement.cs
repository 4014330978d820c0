/*
 * Captures a snapshot of a HUD element's id, local position and control anchor, plus its flip when
 * the control is exactly a dfSprite. The result is a serializable placement record. Setup leaves
 * XOffset unchanged.
 */
using System;
using _GUI._Daikon.HUD;
using Assets._Debug;

[Serializable]
public class HUDPlacement
{
	public string Id;
	
	public float X;
	public float Y;
	public float Z;
	public float XOffset;
	public dfSpriteFlip SpriteFlip;
	public dfAnchorStyle Anchor;
	
	public HUDPlacement() { }
	
	public HUDPlacement(HUDElement hudElement)
	{
		Setup(hudElement);
	}
	
	public void Setup(HUDElement hudElement)
	{
		// A null element only logs, leaving every field at its previous value.
		if(hudElement == null)
		{
			DebugManager.Log("No HUD object, cannot setup HUDPlacement");
			return;
		}
		
		Id = hudElement.Id;
		
		X = hudElement.transform.localPosition.x;
		Y = hudElement.transform.localPosition.y;
		Z = hudElement.transform.localPosition.z;
		
		if (hudElement.Control != null)
			SetupDaikonControl(hudElement);
	}
	
	private void SetupDaikonControl(HUDElement hudElement)
	{
		Anchor = hudElement.Control.Anchor;
		
		// The exact-type comparison excludes subclasses of dfSprite, so their flip is not copied.
		if (hudElement.Control != null && hudElement.Control.GetType() == typeof(dfSprite))
		{
			dfSprite sprite = (dfSprite)hudElement.Control;
			SpriteFlip = sprite.Flip;
		}
	}
}
