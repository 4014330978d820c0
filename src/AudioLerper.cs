/*
 * Moves a float toward a target at a constant rate. Lerp sets the target and a per-second slope
 * from the current value, and each Update adds slope times elapsed time, stopping at the target.
 */
using UnityEngine;

/// <summary>
/// Lerps between two floats over time.
/// </summary>
public class AudioLerper
{        
    private float m_Value;
    private float m_TargetValue;
    private float m_Slope;

    public void Lerp( float TargetValue, float Duration )
    {
        // The value is idle and already at the target, so the call changes nothing.
        if (GetIsLerping() == false && Utilities.AreFloatsEqual(m_Value, TargetValue))
        {
            return;
        }

        Duration = Mathf.Max(Duration, 0);
        m_TargetValue = TargetValue;

        // A zero or negative duration jumps straight to the target and avoids dividing by zero.
        if (Utilities.AreFloatsEqual(0, Duration))
        {
            m_Value = TargetValue;
        }
        else
        {
            // For example, going from 2 to 5 over 1.5 seconds gives a slope of 2 per second.
            m_Slope = (TargetValue - m_Value) / Duration;
        }
    }

    public void Update( float TimeDelta )
    {
        if (GetIsLerping())
        {
            m_Value += m_Slope * TimeDelta;

            // Clamping in the direction of travel keeps a large time step from overshooting the
            // target.
            if (m_Slope > 0)
            {
                m_Value = Mathf.Min(m_Value, m_TargetValue);
            }
            else
            {
                m_Value = Mathf.Max(m_Value, m_TargetValue);
            }
        }
    }

    public bool GetIsLerping()
    {
        return ((!Utilities.AreFloatsEqual(m_Value, m_TargetValue)) ? true : false);
    }

    public float GetValue()
    {
        return m_Value;
    }

    public float GetTargetValue()
    {
        return m_TargetValue;
    }
}
