/*
 * Holds one device quality profile and converts it to and from a semicolon-separated line. The
 * field order is device, models, quality, dpi, minimumMemory, isIncompatible, textureQuality.
 * HasModel decides whether a reported device model belongs to this profile.
 */
using System;
using UnityEngine;

[Serializable]
public class QualityData
{
	public string device = string.Empty;
	public string models = string.Empty;
	public Quality quality;
	public int dpi;
	public int minimumMemory;
	public bool isIncompatible; // No resources will be used, only while the device is still in the compatible list.
	public int textureQuality = -1;

	public QualityData(string device, string models, Quality q, int dpi)
	{
		this.device = device;
		this.models = models;
		this.quality = q;
		this.dpi = dpi;
	}

	public QualityData(string lineToParse)
	{
		try
		{
			// The first three parts are required. If one is missing or quality is not numeric, the
			// exception is logged below and the later fields keep their defaults. For example,
			// "a;b;2" parses with dpi 0, minimumMemory 0, isIncompatible false and textureQuality
			// -1.
			string[] part = lineToParse.Split(';');
			device = part[0];
			models = part[1];
			quality = (Quality)int.Parse(part[2]);
			if(part.Length < 4 || !int.TryParse(part[3], out dpi))
			{
				dpi = 0;
			}
			if(part.Length < 5 || !int.TryParse(part[4], out minimumMemory))
			{
				minimumMemory = 0;
			}
			if(part.Length < 6 || !bool.TryParse(part[5], out isIncompatible))
			{
				isIncompatible = false;
			}
			// A failed int.TryParse writes 0 to textureQuality, so -1 has to be restored
			// explicitly to keep its default.
			if(part.Length < 7 || !int.TryParse(part[6], out textureQuality))
			{
				textureQuality = -1;
			}
		}
		catch(Exception e)
		{
			Debug.LogWarning("Problem with loading quality data for: " + lineToParse + "\n" + e);
		}
	}

	public string ToString()
	{
		// Writes the same order the parsing constructor reads. isIncompatible appears as True or
		// False, which bool.TryParse accepts.
		return device + ";" + models + ";" + (int)quality + ";" + dpi + ";" + minimumMemory + ";" + isIncompatible + ";" + textureQuality;
	}

	public bool HasModel(string model)
	{
		// The first test is an ordinal, case-sensitive substring check on the whole models text.
		// With models "A1,B2", a model of "B2" matches, and so does "1,B".
		if(models.Contains(model))
		{
			return true;
		}

		// Second chance
		var mods = models.Split(',');
		// The fallback checks whether any listed entry appears inside the reported model, so the
		// entry "A1" matches "A1-X". An empty entry, such as one left by a trailing comma, is
		// contained in every string.
		for(int i = 0; i < mods.Length; i++)
		{
			if(model.Contains(mods[i]))
				return true;
		}

		return false;
	}
}
