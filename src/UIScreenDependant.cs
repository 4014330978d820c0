/*
 * Scales a DF-GUI control for small physical screens. Awake works out the screen diagonal in
 * inches from the start resolution and Screen.dpi; only when that is at most Inches (and Inches is
 * positive) does it scale the label text and transform and start a coroutine. The coroutine
 * multiplies the control's position after the first end of frame, then raises onPositionCalculated
 * after a second one. A rich text label's font size is scaled in Start under the same condition.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIScreenDependant : MonoBehaviour
{
    /// <summary>
    /// Raised only when resizing happens, two end-of-frame waits after Awake; on larger screens
    /// listeners are never called.
    /// </summary>
    public System.Action       onPositionCalculated;
    /// <summary>
    /// Diagonal threshold in inches; 0 or a negative value turns resizing off.
    /// </summary>
    public float               Inches;
    public float               Multiplier                   = 1;
    public float               FontMultiplier               = 1;
    public float               ControlPositionMultiplierX   = 1;
    public float               ControlPositionMultiplierY   = 1;
    [HideInInspector]
    public bool                IsResizing;

    private dfControl          control;
    private dfLabel            label;
    private dfRichTextLabel    richLabel;

    private float              startFontSize;
    private double             localInches;

    private void Awake()
    {
        control        = this.gameObject.GetComponent<dfControl>();
        label          = this.gameObject.GetComponent<dfLabel>();
        richLabel      = this.gameObject.GetComponent<dfRichTextLabel>();
        // Captures the unscaled font size so Start multiplies the original value once.
        if (richLabel)
        {
            startFontSize = richLabel.FontSize;
        }

        // Pixel diagonal by Pythagoras: 1920x1080 gives about 2202.9 pixels, and at 320 dpi that
        // is about 6.88 inches. If Screen.dpi is 0 the double division yields infinity and the
        // size check below fails.
        var screenLength = Math.Pow(Math.Pow(QualityManager.StartScreenWidth, 2) + Math.Pow(QualityManager.StartScreenHeight, 2), 0.5);
        localInches = screenLength / Screen.dpi;

        if (localInches <= Inches && Inches > 0)
        {
            IsResizing = true;
            if (label)
            {
                label.TextScale *= FontMultiplier;
                label.PerformLayout();
            }
            // Multiplies the existing scale, so a scale of (1, 1, 1) with Multiplier 1.2 becomes
            // (1.2, 1.2, 1.2).
            var sizeX = this.transform.localScale * Multiplier;
            this.gameObject.transform.localScale = sizeX;
            StartCoroutine(CalculatePosition());

        }
    }

    private void Start()
    {
        if (localInches <= Inches && Inches > 0)
        { 
            if (richLabel)
            {
                // Truncated to int: 15 * 1.1 = 16.5 becomes 16.
                richLabel.FontSize = (int)(startFontSize * FontMultiplier);
                richLabel.PerformLayout();
            }
         
        }

    }

    private IEnumerator CalculatePosition()
    {
        // The position change waits until the end of the first frame, after Start's font change.
        yield return new WaitForEndOfFrame();
        if (control)
        {
            // Only x and y are scaled: (100, -40, 0) with X multiplier 1.5 and Y multiplier 1
            // becomes (150, -40, 0).
            control.Position = new Vector3(control.Position.x * ControlPositionMultiplierX, control.Position.y * ControlPositionMultiplierY, control.Position.z);
            control.PerformLayout();
        }
        // A second end-of-frame wait comes before listeners are told the position is final.
        yield return new WaitForEndOfFrame();

        if (onPositionCalculated != null)
        {
            onPositionCalculated();
            
        }
    }
}
