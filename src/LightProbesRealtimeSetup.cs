/*
 * Replaces the scene's light probe data at startup with a colour-graded copy. Start clones the
 * probes, keeps their raw coefficients and runs SetCurrentSettings once. That method maps every
 * value into 0..1 against the overall range, applies levels, multiply, power, subtract, add,
 * colour multiply and an optional desaturation, then maps it back and writes the result.
 */
using UnityEngine;

public class LightProbesRealtimeSetup : MonoBehaviour
{
    
    private float[] oldCoefficients;
    public float[] OldCoefficients{ get{ return oldCoefficients; } }

    public Color minLevelCorrection = Color.black;
		public Color maxLevelCorrection = Color.white;
		
		public float multiply = 1f;
		public float power = 1f;
    
    public Color substractColor = Color.black;
    public Color addColor = Color.black;
    public Color mulColor = Color.white;
    public Color saturateColor = Color.white;
    public float saturateRange = 0.1f;

    private void Start()
    {
        if(LightmapSettings.lightProbes == null)
            return;

        // The clone is assigned before editing, so coefficient writes go to the copy instead of
        // the shared probe asset.
        LightmapSettings.lightProbes = Instantiate(LightmapSettings.lightProbes) as LightProbes;
        oldCoefficients = LightmapSettings.lightProbes.coefficients;
        
        SetCurrentSettings();
        
        // SetCurrentSettings reads oldCoefficients, so it needs that array set; here it is only
        // set around this call.
        oldCoefficients = null;          
    }

    public void SetCurrentSettings()
    {
        float[] coeffs = new float[oldCoefficients.Length];

        // Starting at 0 keeps 0 inside the range: values from -0.5 to 1.5 give minCoef -0.5 and
        // absCoef 2, so 0.5 normalizes to (0.5 + 0.5) / 2 = 0.5.
        float minCoef = 0f;
        float maxCoef = 0f;
        float absCoef = 0f;

        foreach(float f in oldCoefficients)
        {
            minCoef = Mathf.Min(f, minCoef);
            maxCoef = Mathf.Max(f, maxCoef);
            absCoef = maxCoef - minCoef;
        }
				
				bool hasCorrection = minLevelCorrection != Color.black || maxLevelCorrection != Color.white;
				bool hasMultiply = multiply != 1.0f;
				bool hasPower = power != 1.0f;
				
        bool hasSubstract = substractColor != Color.black;
        bool hasAdd = addColor != Color.black;
        bool hasMul = mulColor != Color.white;
		
        float[] intensity = new float[3];
        // Coefficients come in RGB triples, and t indexes the Color channels r, g and b.
        for(int i = 0; i < coeffs.Length; i += 3)
        {
            intensity[0] = (oldCoefficients[i] * multiply - minCoef) / absCoef;
            intensity[1] = (oldCoefficients[i + 1] * multiply - minCoef) / absCoef;
            intensity[2] = (oldCoefficients[i + 2] * multiply - minCoef) / absCoef;

            for(int t = 0; t < 3; ++t)
            {
                float val = intensity[t];
                float sgn = val > 0 ? 1f : -1f;
                
								if(hasCorrection)
								{
									val = Mathf.Clamp01(val - minLevelCorrection[t]);
									val = Mathf.Clamp01(val / (maxLevelCorrection[t] - minLevelCorrection[t]));
								}
								
								// The sign is held apart so the power curve bends the magnitude
								// and keeps the sign of negative values.
								if(hasPower)
										val = Mathf.Pow(Mathf.Clamp01(val * sgn), power) * sgn;
                
								if(hasSubstract)
										val -= substractColor[t];
                
								if(hasAdd)
										val += addColor[t];
                
								if(hasMul)
										val *= mulColor[t];
                
                val = Mathf.Clamp01(val);
                // Clamping before remapping keeps every output within the original coefficient
                // range.
                coeffs[i + t] = val * absCoef + minCoef;
            }

            if (saturateColor != Color.white || saturateRange <= 0)
            {
                Color currentColor = new Color((coeffs[i] - minCoef) / absCoef,
                                               (coeffs[i + 1] - minCoef) / absCoef,
                                               (coeffs[i + 2] - minCoef) / absCoef);

                float dist = ColorDist(saturateColor, currentColor);
                if (dist < saturateRange)
                {
                    float avrg = (currentColor.r + currentColor.g + currentColor.b) * 0.33333f;
                    // Colours within saturateRange of saturateColor are pulled toward grey, fully
                    // at distance 0: with range 0.1 and distance 0.05 each channel moves halfway
                    // to the average.
                    float desat_r = Mathf.Lerp(currentColor.r, avrg, (1f - dist / saturateRange));
                    float desat_g = Mathf.Lerp(currentColor.g, avrg, (1f - dist / saturateRange));
                    float desat_b = Mathf.Lerp(currentColor.b, avrg, (1f - dist / saturateRange));

                    coeffs[i] = desat_r * absCoef + minCoef;
                    coeffs[i + 1] = desat_g * absCoef + minCoef;
                    coeffs[i + 2] = desat_b * absCoef + minCoef;
                }
            }
        }

        LightmapSettings.lightProbes.coefficients = coeffs;
    }

    public float ColorDist(Color c1, Color c2)
    {
        Vector3 d = new Vector3(c1.r - c2.r, c1.g - c2.g, c1.b - c2.b);
        return d.magnitude;
    }
}
