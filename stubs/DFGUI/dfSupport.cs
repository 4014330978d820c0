// Stand-in for the small support types of the Daikon Forge GUI library (focus event arguments, the
// event category attribute, the list type, touch data, render data, rectangle test); the
// library is not served by any registry.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dfFocusEventArgs : dfControlEventArgs
{
	internal dfFocusEventArgs(dfControl source, dfControl gotFocus, dfControl lostFocus) : base(source)
	{
		GotFocus = gotFocus;
		LostFocus = lostFocus;
	}

	/// <summary>The control that receives the focus (null when the focus is cleared).</summary>
	public dfControl GotFocus { get; private set; }

	/// <summary>The control that loses the focus (null when none had it).</summary>
	public dfControl LostFocus { get; private set; }
}

/// <summary>Groups an event handler type under a category name.</summary>
[AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Event)]
public class dfEventCategoryAttribute : Attribute
{
	public dfEventCategoryAttribute(string category)
	{
		Category = category;
	}

	public string Category { get; private set; }
}

public class dfList<T> : List<T>
{
	public dfList()
	{
	}

	public dfList(IEnumerable<T> items) : base(items)
	{
	}

	/// <summary>The items that match, as a new list.</summary>
	public dfList<T> Where(Func<T, bool> predicate)
	{
		return new dfList<T>(Enumerable.Where(this, predicate));
	}
}

/// <summary>One tracked touch.</summary>
public class dfTouchInfo
{
	public int tapCount { get; private set; }
	public Vector2 position { get; private set; }
	public Vector2 deltaPosition { get; private set; }
	public float deltaTime { get; private set; }
}

/// <summary>The geometry a control renders; nothing is rendered here.</summary>
public class dfRenderData
{
}

public static class dfRectExtensions
{
	public static bool Intersects(this Rect rect, Rect other)
	{
		return rect.xMin < other.xMax && other.xMin < rect.xMax && rect.yMin < other.yMax && other.yMin < rect.yMax;
	}
}
