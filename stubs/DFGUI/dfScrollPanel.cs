// Stand-in for the Daikon Forge GUI library's scrolling containers (dfScrollPanel, the game's cyclic
// variant dfCyclicScrollPanel) and the flow layout component (dfPanelFlowLayout); the library is not
// served by any registry. Scrolling moves the child controls; with AutoLayout the children are laid
// out one after another in a row.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dfScrollPanel : dfControl
{
	public enum FlowDirectionType
	{
		Horizontal
	}

	[SerializeField] protected FlowDirectionType flowDirection;
	[SerializeField] protected RectOffset flowPadding = new RectOffset();
	[SerializeField] protected RectOffset scrollPadding = new RectOffset();
	[SerializeField] protected bool autoLayout;
	[SerializeField] protected bool autoReset;
	[SerializeField] protected Vector2 scrollPosition;
	private Vector2 scrollMomentum;
	private bool scrollingDisabled;
	private int selectedIndex;

	public event PropertyChangedEventHandler<Vector2> ScrollPositionChanged;

	public FlowDirectionType FlowDirection
	{
		get { return flowDirection; }
		set { flowDirection = value; PerformLayout(); }
	}

	/// <summary>The space around each child in the flow.</summary>
	public RectOffset FlowPadding
	{
		get { return flowPadding; }
		set { flowPadding = value ?? new RectOffset(); PerformLayout(); }
	}

	/// <summary>The space between the panel's edges and its content.</summary>
	public RectOffset ScrollPadding
	{
		get { return scrollPadding; }
		set { scrollPadding = value ?? new RectOffset(); PerformLayout(); }
	}

	public bool AutoLayout
	{
		get { return autoLayout; }
		set { autoLayout = value; PerformLayout(); }
	}

	/// <summary>Whether the panel scrolls back to the start when its controls change.</summary>
	public bool AutoReset
	{
		get { return autoReset; }
		set { autoReset = value; }
	}

	/// <summary>The speed of a fling in progress; no pointer drags the panel here.</summary>
	public Vector2 ScrollMomentum
	{
		get { return scrollMomentum; }
	}

	/// <summary>The scrolled offset, kept between zero and the content's overflow.</summary>
	public Vector2 ScrollPosition
	{
		get { return scrollPosition; }
		set
		{
			if (scrollingDisabled)
				return;
			value = Vector2.Min(Vector2.Max(value, Vector2.zero), MaxScrollPosition());
			if (value == scrollPosition)
				return;
			var delta = value - scrollPosition;
			scrollPosition = value;
			foreach (var child in Controls)
				child.RelativePosition -= new Vector3(delta.x, delta.y, 0f);
			Invalidate();
			RaiseChanged(ScrollPositionChanged, "OnScrollPositionChanged", value);
		}
	}

	/// <summary>The index of the child last moved to.</summary>
	public int SelectedIndex
	{
		get { return selectedIndex; }
		private set
		{
			if (value == selectedIndex)
				return;
			selectedIndex = value;
			Signal("OnSelectedIndexChanged", this, value);
		}
	}

	/// <summary>The extent of the content, from the panel's edge before scrolling.</summary>
	private Vector2 ContentExtent()
	{
		var extent = Vector2.zero;
		foreach (var child in Controls.Where(c => c.IsVisible))
		{
			var end = (Vector2)child.RelativePosition + scrollPosition + child.Size;
			extent = Vector2.Max(extent, end);
		}
		return extent + new Vector2(scrollPadding.right, scrollPadding.bottom);
	}

	private Vector2 MaxScrollPosition()
	{
		return Vector2.Max(ContentExtent() - Size, Vector2.zero);
	}

	public float MaxXScrollPosition()
	{
		return MaxScrollPosition().x;
	}

	/// <summary>Stops the panel from scrolling.</summary>
	public void DisableScrolling()
	{
		scrollingDisabled = true;
	}

	/// <summary>Scrolls back to the start.</summary>
	public void Reset()
	{
		scrollMomentum = Vector2.zero;
		ScrollPosition = Vector2.zero;
	}

	/// <summary>Scrolls the child at that index to the start of the view and selects it.</summary>
	public void MoveToIndex(int index)
	{
		var controls = Controls;
		if (index < 0 || index >= controls.Count)
			return;
		var start = (Vector2)controls[index].RelativePosition + scrollPosition - new Vector2(scrollPadding.left, scrollPadding.top);
		SelectedIndex = index;
		ScrollPosition = new Vector2(start.x, scrollPosition.y);
	}

	/// <summary>Scrolls as little as needed for the child to be wholly in view.</summary>
	public void ScrollIntoView(dfControl control)
	{
		if (control == null || control.Parent != this)
			return;
		var position = scrollPosition;
		var start = (Vector2)control.RelativePosition + scrollPosition;
		var view = Size - new Vector2(scrollPadding.horizontal, scrollPadding.vertical);
		var topLeft = start - new Vector2(scrollPadding.left, scrollPadding.top);
		var bottomRight = topLeft + control.Size - view;
		position.x = Mathf.Max(Mathf.Min(position.x, topLeft.x), bottomRight.x);
		position.y = Mathf.Max(Mathf.Min(position.y, topLeft.y), bottomRight.y);
		ScrollPosition = position;
	}

	/// <summary>Moves the child to that place among the children.</summary>
	public void SetControlIndex(dfControl control, int index)
	{
		if (control != null && control.Parent == this)
			control.ZOrder = index;
	}

	protected override void OnControlsChanged()
	{
		if (autoReset)
			Reset();
		PerformLayout();
	}

	/// <summary>The children in the order they are laid out.</summary>
	protected virtual IEnumerable<dfControl> LayoutOrder()
	{
		return Controls;
	}

	public override void PerformLayout()
	{
		if (autoLayout)
		{
			var cursor = new Vector2(scrollPadding.left + flowPadding.left, scrollPadding.top + flowPadding.top);
			foreach (var child in LayoutOrder().Where(c => c.IsVisible))
			{
				child.RelativePosition = new Vector3(cursor.x - scrollPosition.x, cursor.y - scrollPosition.y, child.RelativePosition.z);
				cursor.x += child.Width + flowPadding.horizontal;
			}
			ScrollPosition = scrollPosition;
		}
		base.PerformLayout();
	}
}

/// <summary>A scroll panel whose children are laid out in a cycle that starts at FirstPanel.</summary>
public class dfCyclicScrollPanel : dfScrollPanel
{
	[SerializeField] protected int firstPanel;
	private dfControl selected;

	public int FirstPanel
	{
		get { return firstPanel; }
		set { firstPanel = value; PerformLayout(); }
	}

	/// <summary>The selected child; selecting one scrolls it into view.</summary>
	public dfControl selectedControl
	{
		get { return selected; }
		set
		{
			selected = value;
			ScrollIntoView(value);
		}
	}

	protected override IEnumerable<dfControl> LayoutOrder()
	{
		var controls = Controls;
		if (controls.Count == 0)
			return controls;
		int first = ((firstPanel % controls.Count) + controls.Count) % controls.Count;
		return controls.Skip(first).Concat(controls.Take(first));
	}
}

/// <summary>Lays out the child controls of its control in a row or column, wrapping at the control's edge.</summary>
public class dfPanelFlowLayout : MonoBehaviour
{
	[SerializeField] protected dfControlOrientation flowDirection;
	[SerializeField] protected RectOffset borderPadding = new RectOffset();
	[SerializeField] protected Vector2 itemSpacing;

	public void PerformLayout()
	{
		var owner = GetComponent<dfControl>();
		if (owner == null)
			return;
		bool horizontal = flowDirection == dfControlOrientation.Horizontal;
		var cursor = new Vector2(borderPadding.left, borderPadding.top);
		float line = 0f;
		foreach (var child in owner.Controls.Where(c => c.IsVisible))
		{
			if (horizontal && cursor.x > borderPadding.left && cursor.x + child.Width > owner.Width - borderPadding.right)
			{
				cursor = new Vector2(borderPadding.left, cursor.y + line + itemSpacing.y);
				line = 0f;
			}
			else if (!horizontal && cursor.y > borderPadding.top && cursor.y + child.Height > owner.Height - borderPadding.bottom)
			{
				cursor = new Vector2(cursor.x + line + itemSpacing.x, borderPadding.top);
				line = 0f;
			}
			child.RelativePosition = new Vector3(cursor.x, cursor.y, child.RelativePosition.z);
			if (horizontal)
			{
				cursor.x += child.Width + itemSpacing.x;
				line = Mathf.Max(line, child.Height);
			}
			else
			{
				cursor.y += child.Height + itemSpacing.y;
				line = Mathf.Max(line, child.Width);
			}
		}
		owner.Invalidate();
	}
}
