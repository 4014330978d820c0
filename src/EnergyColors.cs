/*
 * Maps each energy type to a display colour by using the type's byte value as an index into a
 * fixed table, optionally darkened or brightened by a multiplier.
 */
using UnityEngine;

public static class EnergyColors
{
    
    /// <summary>
    /// Entry order must follow the EnergyType byte values, because both getters index the table
    /// directly with the cast enum.
    /// </summary>
    public static Color[] energyTypeColors = 
    {
        new Color(0.07843137f , 0.4705882f, 1f),		//Blue 
        Color.yellow,									//Yellow 
        new Color(0.16f, 0.16f, 0.16f),				    //Black 
        new Color(0.11f,0.61f, 0.08f),                  //Green 
        Color.magenta,                                  //Purple 
        new Color(0.7215686f, 0.01176471f, 1),          //Void 
        Color.white,                                    //White 
    };

    public static Color GetColor(EnergyType type, float brightness = 1)
    {
		var id = (byte)type;
		
		// Out-of-range ids log an error and fall back to blue instead of throwing.
		if (id >= energyTypeColors.Length)
		{
			Debug.LogError("Color id higher than possible colors: " + id + " vs " + energyTypeColors.Length);
			return Color.blue;
		}
		
		var color = energyTypeColors[id];

		// Scaling rebuilds the colour from r, g and b only, so alpha becomes 1. Example: blue at
		// brightness 0.5 gives about (0.039, 0.235, 0.5).
		if (brightness != 1)
		{
			color = new Color(color.r * brightness, color.g * brightness, color.b * brightness);
		}

		return color;
    }

    /// <summary>
    /// Same lookup and scaling as GetColor, but without the range check; the Color result converts
    /// implicitly to Color32 on return.
    /// </summary>
    public static Color32 GetColor32(EnergyType type, float brightness = 1)
    {
		var id = (byte)type;
		var col = energyTypeColors[id];

		if (brightness != 1)
		{
			col = new Color(col.r * brightness, col.g * brightness, col.b * brightness);
		}


		return col;
    }
}
