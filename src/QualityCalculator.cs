/*
 * Picks a rendering quality tier, a target DPI and a texture-quality level from the device's CPU
 * count, memory sizes and graphics features. It also snaps a screen's aspect ratio to the next
 * listed common ratio. The methods are static and independent, except that the DPI and texture
 * calculations take the quality tier as input.
 */
using UnityEngine;

  public class QualityCalculator {
    public class Ratio {
      public float w, h;
      public Ratio(float w, float h) {
        this.w = w;
        this.h = h;
      }
      public float RatioVal {
        get { return w / h; }
      }

    }
    public static Ratio[] sortedAspectRatios = new Ratio[]{new Ratio(4f, 3f), new Ratio(3f, 2f), new Ratio(16f, 10), new Ratio(16f, 9f)};


    public static Quality CalcQualityForCurrentDevice() {
      Quality targetQuality = Quality.Best;
      targetQuality = CalcCurrentHardwareQuality();
      return targetQuality;
    }

    /// <summary>
    /// Quality starts at Best, and each rule can only cap it through ToLowerQ, never raise it.
    /// Graphics memory of exactly 120 or 200, or of 90 or less, leaves that rule without effect.
    /// </summary>
    public static Quality CalcCurrentHardwareQuality() {
      Quality q = Quality.Best;

      if (SystemInfo.processorCount == 3) {
        q = ToLowerQ(q, Quality.Med);
      } else if (SystemInfo.processorCount == 2) {
        q = ToLowerQ(q, Quality.Lo);
      } else if (SystemInfo.processorCount == 1) {
        q = ToLowerQ(q, Quality.SuperLo);
      }

      if (SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize < 999) {
        q = ToLowerQ(q, Quality.SuperLo);
      } else if (SystemInfo.systemMemorySize < 1500) {
        q = ToLowerQ(q, Quality.Lo);
      } else if (SystemInfo.systemMemorySize < 4000) {
        q = ToLowerQ(q, Quality.Hi);
      }

      if (SystemInfo.graphicsMemorySize < 200 && SystemInfo.graphicsMemorySize>120) {
        q = ToLowerQ(q, Quality.Med);
      } else if (SystemInfo.graphicsMemorySize < 120 && SystemInfo.graphicsMemorySize > 90) {
        q = ToLowerQ(q, Quality.Lo);
      }


      if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsShadows || !SystemInfo.supportsRenderTextures) {
        q = ToLowerQ(q, Quality.Med);
      }
      return q;
    }


    /// <summary>
    /// The method returns the quality with the smaller enum value.
    /// </summary>
    public static Quality ToLowerQ(Quality q1, Quality q2) {
      if (q1 < q2) {
        return q1;
      }
      return q2;
    }

    /// <summary>
    /// Calculates DPI for current device.
    /// </summary>
    /// <returns>DPI for the current device.</returns>
    /// <param name="quality">current quality</param>
    /// <param name="baseScreenWidth">base screen width for the base DPI</param>
    /// <param name="baseScreenHeight">base screen height for the base DPI</param>
    public static float CalcDpiForCurrentDevice(Quality quality, float baseScreenWidth, float baseScreenHeight) {
      float dpi = Screen.dpi;
      dpi = CalcBestDpiForCurrentHardware(quality, baseScreenWidth, baseScreenHeight);
      return dpi;
    }

    /// <summary>
    /// The base screen size is converted to a diagonal in inches, and the quality blends the
    /// bounds. At t = 1, a 4.7-inch diagonal gives 320, and a 10-inch diagonal gives 320 - 60 =
    /// 260. The result is at least 50, is capped at the device DPI, and is snapped to the device
    /// DPI when within 10.
    /// </summary>
    public static float CalcBestDpiForCurrentHardware(Quality quality, float baseScreenWidth, float baseScreenHeight) {
      float upperBoundDpi = 320f;
      float lowerBoundDpi = 200f;
      float upperBoundSpan = 260f;
      float lowerBoundSpan = 180f;
      Vector2 baseDeviceSize = new Vector2(baseScreenWidth / (float)Screen.dpi, baseScreenHeight / (float)Screen.dpi);
      float spanReal = baseDeviceSize.magnitude;
      float t = (1f + (float)quality) / 5f;
      float lowerBound = Mathf.Lerp(lowerBoundDpi, upperBoundDpi, t);
      float upperBound = Mathf.Lerp(lowerBoundSpan, upperBoundSpan, t);
      float newDpi = (upperBound - lowerBound) * (spanReal - 4.7f) / 5.3f;
      float expectedDpi = lowerBound + newDpi;
      if (expectedDpi < 50) {
        expectedDpi = 50;
      }
      if (Screen.dpi < expectedDpi) {
        Debug.LogWarning("Expected dpi " + expectedDpi + " is bigger than device dpi " + Screen.dpi);
        expectedDpi = Screen.dpi;
      }
      if (Mathf.Abs(Screen.dpi - expectedDpi) < 10) {
        expectedDpi = Screen.dpi;
      }

      return expectedDpi;
    }

    public static int CalcTexQForCurrentHardware(Quality quality) {
      // Because && binds tighter than ||, the method returns 0 when quality is above Med with
      // enough memory, or when quality is Lo with at least 1300 MB of system memory, and returns 1
      // otherwise.
      if ((int)quality > (int)Quality.Med &&
          (SystemInfo.graphicsMemorySize > 220 || SystemInfo.systemMemorySize >= 2000)
          || Quality.Lo == quality && SystemInfo.systemMemorySize >= 1300) {
        return 0;
      }
      return 1;
    }



    /// <summary>
    /// The ratios are walked in ascending order. An exact match (within 0.001) is returned as-is,
    /// and otherwise the first wider ratio is returned. For example, 1024x600 (1.707) becomes 16:9,
    /// and anything wider than 16:9 is returned unchanged with a warning.
    /// </summary>
    public static float GetFixedScreenAspect(int screenWidth, int screenHeight) {
      float aspectRatio = (float)screenWidth / (float)screenHeight;
      foreach (Ratio ratio in sortedAspectRatios) {
        float span = aspectRatio - ratio.RatioVal;
        if (Mathf.Abs(span) < 0.001f) {
          return aspectRatio;
        }
        if (span < 0) {
          return ratio.RatioVal;
        }
      }
      Debug.LogWarning("Unfound good aspect ratio for old ratio " + aspectRatio); 
      return aspectRatio;
    }
  }
