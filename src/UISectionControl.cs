/*
 * Makes a navigable control raise onSelect when it is selected, either through Select or by the
 * mouse action set in selectAction (down, click or up). UISection listens to this event to track
 * the selected child.
 */
using UnityEngine;

public class UISectionControl : ControlNavigation
{
	public delegate void OnSelect(dfControl sectionControl);
	public event OnSelect onSelect;

    protected override void Awake() {
        base.Awake();
        switch (this.selectAction) {
	    case ControlAction.Down:
            this.Control.MouseDown += this.OnMouseSelect;
	        break;
	    case ControlAction.Click:
            this.Control.Click += this.OnMouseSelect;
	        break;
	    case ControlAction.Up:
            this.Control.MouseUp += this.OnMouseSelect;
	        break;
	    default:
	        break;
	    }
    }

    /// <summary>
    /// Removes the same handler Awake added, chosen again from selectAction.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();
        switch (this.selectAction) {
	    case ControlAction.Down:
            this.Control.MouseDown -= this.OnMouseSelect;
	        break;
	    case ControlAction.Click:
            this.Control.Click -= this.OnMouseSelect;
	        break;
	    case ControlAction.Up:
            this.Control.MouseUp -= this.OnMouseSelect;
	        break;
	    default:
	        break;
	    }
    }

	public void Select()
	{
		this.Select(this.Control);
	}

	protected override void Select(dfControl control)
	{
        base.Select(control);
        if (this.onSelect != null)
        {
            this.onSelect(control);
        }
    }

	/// <summary>
	/// Mouse selection raises onSelect without calling the base Select, unlike the Select path.
	/// </summary>
	protected void OnMouseSelect(dfControl control, dfMouseEventArgs args)
	{
		if (this.onSelect != null)
        {
            this.onSelect(control);
        }
	}
}
