/*
 * HUDMenu adds no behaviour of its own; showing and hiding come from UIContainer.
 */
using _GUI._Daikon;
using UnityEngine;

public class HUDMenu : UIContainer
{	
	public HUDMenu() : base()
	{
		
	}
}
