/*
 * Sets the attached dfPanel width to a clamped 0–1 share of its maximum width, so 0.5 of 400 gives
 * 200.
 */
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.DailyReward
{
    public class ProgressBarPanel : MonoBehaviour
    {
        public void SetValue(float value)
        {
            value = Mathf.Clamp01(value);
            var panel = GetComponent<dfPanel>();
            panel.Width = panel.MaximumSize.x * value;
        }
    }
}
