/*
 * Serializable preset holding one list of HUD placements, which stays null until assigned.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class HUDPreset
{
	public List<HUDPlacement> HUDPlacementList;

    public HUDPreset()
    {

    }
}
