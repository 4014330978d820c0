using UnityEngine;

public static class Constants
{
    public const int s_SafetyLoopCount = 32;

    //used when attempting to find points that are virtually the same
    public const float s_SmallDelta = 0.0001f;

    //used to convert from log values of radix 10 to log values of radix 2 ( which give us steps vs. time )
    public const float s_Log2 = 0.30103f;

    /// <summary>
    /// Pi / 2 is about 1.5708 radians, a quarter turn.
    /// </summary>
    public const float s_HalfPi = Mathf.PI / 2;
    public const float s_TwoPi = Mathf.PI * 2;
    public const float s_DegreesInCircle = 360.0f;
    public const float s_HalfDegreesInCircle = 180.0f;
    /// <summary>
    /// Derived from the half circle: 180 / 2 gives 90.
    /// </summary>
    public const float s_QuarterDegreesInCircle = s_HalfDegreesInCircle / 2.0f;

    //clamping colors byte-wise so they end up as proper Color32
    public const int s_MinRGBA = 0;
    /// <summary>
    /// 255 is the top of a byte channel, which is the range Color32 holds per component.
    /// </summary>
    public const int s_MaxRGBA = 255;
    public const int s_CullDistance = 100000;
}
