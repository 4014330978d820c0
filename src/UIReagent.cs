/*
 * Shows a reagent amount as a label and keeps the raw number: 3 shows "+3", and 0 shows an empty
 * label.
 */
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

public class UIReagent : _GUI._Daikon.Core.UIElement
{
	public ReagentType ReagentType;
    public dfLabel LabelValue;

    [HideInInspector]
    public int value;

    public void SetValue(int value)
    {
        this.value = value;
		LabelValue.Text = value == 0 ? string.Empty : "+" + value.ToString();
    }
}
