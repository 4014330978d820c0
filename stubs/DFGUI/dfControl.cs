// Stand-in for the Daikon Forge GUI library's base control (dfControl); the library is not served by
// any registry. No renderer: a control is a MonoBehaviour in the transform hierarchy that holds its
// state (visibility, enabled state, size, position, colour, z-order, focus) and raises its events
// when that state changes. As in the library, each event is also signalled to the other components
// of the control's GameObject (a method of the event's On* name), and mouse events that no handler
// used bubble up to the parent control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class dfControl : MonoBehaviour, IDFControlHost
{
	[SerializeField] protected bool isVisible = true;
	[SerializeField] protected bool isEnabled = true;
	[SerializeField] protected bool isInteractive = true;
	[SerializeField] protected bool canFocus = true;
	[SerializeField] protected bool autoFocus;
	[SerializeField] protected Color32 color = new Color32(255, 255, 255, 255);
	[SerializeField] protected float opacity = 1f;
	[SerializeField] protected Vector2 size;
	[SerializeField] protected Vector2 maxSize;
	[SerializeField] protected Vector3 relativePosition;
	[SerializeField] protected dfAnchorStyle anchor = dfAnchorStyle.Top | dfAnchorStyle.Left;
	[SerializeField] protected int zIndex = -1;

	/// <summary>The sound of a tap on the control: the default one, a code of the GUI's sounds or an event of its own.</summary>
	public GUIAudioEventType TapAudioEventType;
	public GUIAudioEventCode TapAudioEventCode;
	public AudioEvent TapAudioEvent;

	private bool isClipped;

	public event MouseEventHandler Click;
	public event MouseEventHandler MouseDown;
	public event MouseEventHandler MouseUp;
	public event MouseEventHandler MouseEnter;
	public event MouseEventHandler MouseLeave;
	/// <summary>Raised when a language is loaded into the control's GUI.</summary>
	public event MouseEventHandler Localized;
	public event FocusEventHandler LostFocus;
	public event FocusEventHandler EnterFocus;
	public event FocusEventHandler LeaveFocus;
	public event DragEventHandler DragStart;
	public event DragEventHandler DragEnd;
	public event PropertyChangedEventHandler<bool> IsVisibleChanged;
	public event PropertyChangedEventHandler<bool> ControlShown;
	public event PropertyChangedEventHandler<bool> ControlHidden;
	public event PropertyChangedEventHandler<bool> IsEnabledChanged;
	public event PropertyChangedEventHandler<bool> ControlClippingChanged;
	public event PropertyChangedEventHandler<Vector2> SizeChanged;

	public virtual void Awake()
	{
		if (zIndex < 0)
		{
			var parent = Parent;
			zIndex = parent != null ? parent.Controls.Count - 1 : 0;
		}
	}

	#region Hierarchy

	public dfControl Parent
	{
		get { return transform.parent != null ? transform.parent.GetComponent<dfControl>() : null; }
	}

	/// <summary>The child controls, in z-order.</summary>
	public dfList<dfControl> Controls
	{
		get
		{
			var children = new List<dfControl>();
			for (int i = 0; i < transform.childCount; i++)
			{
				var child = transform.GetChild(i).GetComponent<dfControl>();
				if (child != null)
					children.Add(child);
			}
			return new dfList<dfControl>(children.OrderBy(c => c.zIndex < 0 ? int.MaxValue : c.zIndex));
		}
	}

	public T AddControl<T>() where T : dfControl
	{
		return (T)AddControl(typeof(T));
	}

	public dfControl AddControl(Type controlType)
	{
		var child = (dfControl)new GameObject(controlType.Name).AddComponent(controlType);
		AddControl(child);
		return child;
	}

	public void AddControl(dfControl child)
	{
		if (child.transform.parent == transform)
			return;
		var oldParent = child.Parent;
		child.transform.parent = transform;
		child.zIndex = int.MaxValue;
		if (oldParent != null)
		{
			oldParent.Renumber();
			oldParent.OnControlsChanged();
		}
		Renumber();
		child.OnParentChanged();
		OnControlsChanged();
	}

	public dfControl AddPrefab(GameObject prefab)
	{
		var instance = (GameObject)Instantiate(prefab);
		var child = instance.GetComponent<dfControl>();
		AddControl(child);
		return child;
	}

	/// <summary>Detaches the child; with destroy it is destroyed as well.</summary>
	public void RemoveControl(dfControl child, bool destroy = false)
	{
		if (child == null || child.transform.parent != transform)
			return;
		if (child.ContainsFocus)
			dfGUIManager.SetFocus(null);
		child.transform.parent = null;
		Renumber();
		OnControlsChanged();
		if (destroy)
			Destroy(child.gameObject);
	}

	/// <summary>Removes and destroys every child control.</summary>
	public void Clear()
	{
		foreach (var child in Controls)
			RemoveControl(child, true);
	}

	/// <summary>Called after a child control was added or removed.</summary>
	protected virtual void OnControlsChanged()
	{
		Invalidate();
	}

	public virtual void OnParentChanged()
	{
		Invalidate();
	}

	/// <summary>Numbers the child controls 0..n-1 in their current order.</summary>
	private void Renumber()
	{
		int index = 0;
		foreach (var child in Controls)
			child.zIndex = index++;
	}

	/// <summary>The position among the sibling controls; setting it moves the control there.</summary>
	public int ZOrder
	{
		get { return zIndex; }
		set
		{
			var parent = Parent;
			if (parent == null)
			{
				zIndex = value;
				return;
			}
			var siblings = parent.Controls;
			siblings.Remove(this);
			siblings.Insert(Mathf.Clamp(value, 0, siblings.Count), this);
			for (int i = 0; i < siblings.Count; i++)
				siblings[i].zIndex = i;
			parent.OnControlsChanged();
		}
	}

	/// <summary>The raw z-index, set without reordering the siblings.</summary>
	public int zindex
	{
		get { return zIndex; }
		set { zIndex = value; }
	}

	public void BringToFront()
	{
		var parent = Parent;
		ZOrder = parent != null ? parent.Controls.Count - 1 : zIndex;
	}

	public void SendToBack()
	{
		ZOrder = 0;
	}

	/// <summary>The place of the control in a depth-first walk of its GUI, children in z-order.</summary>
	public int RenderOrder
	{
		get
		{
			var order = new List<dfControl>();
			var manager = GetManager();
			IEnumerable<dfControl> roots;
			if (manager != null)
				roots = manager.GetComponentsInChildren<dfControl>(true).Where(c => c.Parent == null).OrderBy(c => c.zIndex);
			else
			{
				var root = this;
				while (root.Parent != null)
					root = root.Parent;
				roots = new[] { root };
			}
			foreach (var root in roots)
				Collect(root, order);
			return order.IndexOf(this);
		}
	}

	private static void Collect(dfControl control, List<dfControl> order)
	{
		order.Add(control);
		foreach (var child in control.Controls)
			Collect(child, order);
	}

	public dfGUIManager GetManager()
	{
		for (var t = transform; t != null; t = t.parent)
		{
			var manager = t.GetComponent<dfGUIManager>();
			if (manager != null)
				return manager;
		}
		return null;
	}

	public dfGUIManager GUIManager
	{
		get { return GetManager(); }
	}

	#endregion

	#region State

	/// <summary>True when this control and all of its parents are visible.</summary>
	public bool IsVisible
	{
		get { return isVisible && (Parent == null || Parent.IsVisible); }
		set
		{
			if (isVisible == value)
				return;
			var subtree = GetComponentsInChildren<dfControl>(true);
			var before = subtree.Select(c => c.IsVisible).ToArray();
			isVisible = value;
			if (!value && ContainsFocus)
				dfGUIManager.SetFocus(null);
			for (int i = 0; i < subtree.Length; i++)
			{
				if (subtree[i].IsVisible != before[i])
					subtree[i].OnIsVisibleChanged();
			}
		}
	}

	public void Show()
	{
		IsVisible = true;
	}

	public void Hide()
	{
		IsVisible = false;
	}

	protected internal virtual void OnIsVisibleChanged()
	{
		bool value = IsVisible;
		Invalidate();
		RaiseChanged(IsVisibleChanged, "OnIsVisibleChanged", value);
		if (value && ControlShown != null)
			ControlShown(this, true);
		if (!value && ControlHidden != null)
			ControlHidden(this, false);
	}

	/// <summary>True when this control and all of its parents are enabled.</summary>
	public bool IsEnabled
	{
		get { return isEnabled && (Parent == null || Parent.IsEnabled); }
		set
		{
			if (isEnabled == value)
				return;
			var subtree = GetComponentsInChildren<dfControl>(true);
			var before = subtree.Select(c => c.IsEnabled).ToArray();
			isEnabled = value;
			if (!value && ContainsFocus)
				dfGUIManager.SetFocus(null);
			for (int i = 0; i < subtree.Length; i++)
			{
				if (subtree[i].IsEnabled != before[i])
					subtree[i].OnIsEnabledChanged();
			}
		}
	}

	public void Enable()
	{
		IsEnabled = true;
	}

	public void Disable()
	{
		IsEnabled = false;
	}

	protected internal virtual void OnIsEnabledChanged()
	{
		Invalidate();
		RaiseChanged(IsEnabledChanged, "OnIsEnabledChanged", IsEnabled);
	}

	/// <summary>Whether the input manager delivers mouse events to this control.</summary>
	public bool IsInteractive
	{
		get { return isInteractive; }
		set { isInteractive = value; }
	}

	public Color32 Color
	{
		get { return color; }
		set { color = value; Invalidate(); }
	}

	public float Opacity
	{
		get { return opacity; }
		set { opacity = Mathf.Clamp01(value); Invalidate(); }
	}

	public dfAnchorStyle Anchor
	{
		get { return anchor; }
		set { anchor = value; Invalidate(); }
	}

	/// <summary>The clipping of the control by its container; a change raises ControlClippingChanged.</summary>
	public void setClippingState(bool clipped)
	{
		if (isClipped == clipped)
			return;
		isClipped = clipped;
		if (ControlClippingChanged != null)
			ControlClippingChanged(this, clipped);
	}

	/// <summary>Does nothing: there is no renderer to redraw the control.</summary>
	public void Invalidate()
	{
	}

	/// <summary>Does nothing: there is no renderer to redraw the control or the controls below it.</summary>
	public void Invalidate(bool includeChildren)
	{
	}

	public virtual void PerformLayout()
	{
		var flow = GetComponent<dfPanelFlowLayout>();
		if (flow != null)
			flow.PerformLayout();
		Invalidate();
	}

	public void OnResolutionChanged(Vector2 previousResolution, Vector2 currentResolution)
	{
		PerformLayout();
	}

	#endregion

	#region Size and position

	public Vector2 Size
	{
		get { return size; }
		set
		{
			if (maxSize.x > 0) value.x = Mathf.Min(value.x, maxSize.x);
			if (maxSize.y > 0) value.y = Mathf.Min(value.y, maxSize.y);
			value = Vector2.Max(value, Vector2.zero);
			if (value == size)
				return;
			size = value;
			OnSizeChanged();
		}
	}

	protected internal virtual void OnSizeChanged()
	{
		Invalidate();
		RaiseChanged(SizeChanged, "OnSizeChanged", size);
	}

	public float Width
	{
		get { return size.x; }
		set { Size = new Vector2(value, size.y); }
	}

	public float Height
	{
		get { return size.y; }
		set { Size = new Vector2(size.x, value); }
	}

	public Vector2 MaximumSize
	{
		get { return maxSize; }
		set { maxSize = value; Size = size; }
	}

	/// <summary>The offset of the top left corner from the parent's, in GUI pixels, y downwards.</summary>
	public Vector3 RelativePosition
	{
		get { return relativePosition; }
		set
		{
			if (value == relativePosition)
				return;
			relativePosition = value;
			Invalidate();
		}
	}

	/// <summary>The same offset with y upwards, as the library's Position.</summary>
	public Vector3 Position
	{
		get { return new Vector3(relativePosition.x, -relativePosition.y, relativePosition.z); }
		set { RelativePosition = new Vector3(value.x, -value.y, value.z); }
	}

	/// <summary>The top left corner in the GUI's pixels.</summary>
	public Vector3 GetAbsolutePosition()
	{
		var position = relativePosition;
		for (var parent = Parent; parent != null; parent = parent.Parent)
			position += parent.relativePosition;
		return position;
	}

	public float PixelsToUnits()
	{
		var manager = GetManager();
		return manager != null ? manager.PixelsToUnits() : 1f;
	}

	/// <summary>The world position of the control's centre, the GUI's centre being its manager's position.</summary>
	public Vector3 GetCenter()
	{
		var manager = GetManager();
		var screen = manager != null ? manager.GetScreenSize() : size;
		var origin = manager != null ? manager.transform.position : Vector3.zero;
		var absolute = GetAbsolutePosition();
		var units = PixelsToUnits();
		return origin + new Vector3((absolute.x + size.x / 2 - screen.x / 2) * units, (screen.y / 2 - absolute.y - size.y / 2) * units, 0f);
	}

	/// <summary>The control's rectangle in screen pixels, y downwards.</summary>
	public Rect GetScreenRect()
	{
		var manager = GetManager();
		float scale = manager != null ? manager.GuiToScreenScale() : 1f;
		var absolute = GetAbsolutePosition();
		return new Rect(absolute.x * scale, absolute.y * scale, size.x * scale, size.y * scale);
	}

	#endregion

	#region Focus

	public bool CanFocus
	{
		get { return canFocus; }
		set { canFocus = value; }
	}

	/// <summary>Whether a mouse press gives the control the focus.</summary>
	public bool AutoFocus
	{
		get { return autoFocus; }
		set { autoFocus = value; }
	}

	public bool HasFocus
	{
		get { return dfGUIManager.GetFocusedControl() == this; }
	}

	/// <summary>True when this control or one of its descendants has the focus.</summary>
	public bool ContainsFocus
	{
		get { return Contains(dfGUIManager.GetFocusedControl()); }
	}

	/// <summary>True when the input manager has this control or a descendant under the mouse.</summary>
	public bool ContainsMouse
	{
		get { return Contains(dfInputManager.ControlUnderMouse); }
	}

	private bool Contains(dfControl control)
	{
		for (; control != null; control = control.Parent)
		{
			if (control == this)
				return true;
		}
		return false;
	}

	public void Focus()
	{
		if (CanFocus && IsEnabled && IsVisible)
			dfGUIManager.SetFocus(this);
	}

	public void Unfocus()
	{
		if (ContainsFocus)
			dfGUIManager.SetFocus(null);
	}

	protected internal virtual void OnGotFocus(dfFocusEventArgs args)
	{
		Signal("OnGotFocus", this, args);
	}

	protected internal virtual void OnLostFocus(dfFocusEventArgs args)
	{
		if (LostFocus != null)
			LostFocus(this, args);
		Signal("OnLostFocus", this, args);
	}

	protected internal virtual void OnEnterFocus(dfFocusEventArgs args)
	{
		if (EnterFocus != null)
			EnterFocus(this, args);
		Signal("OnEnterFocus", this, args);
	}

	protected internal virtual void OnLeaveFocus(dfFocusEventArgs args)
	{
		if (LeaveFocus != null)
			LeaveFocus(this, args);
		Signal("OnLeaveFocus", this, args);
	}

	#endregion

	#region Mouse and drag

	/// <summary>Clicks the control from code, without the input manager's checks.</summary>
	public void DoClick()
	{
		OnClick(new dfMouseEventArgs(this, dfMouseButtons.Left, 1, new Ray(), Vector2.zero, 0f));
	}

	protected internal virtual void OnClick(dfMouseEventArgs args)
	{
		if (Click != null)
			Click(this, args);
		Signal("OnClick", this, args);
		if (!args.Used && Parent != null)
			Parent.OnClick(args);
	}

	protected internal virtual void OnMouseDown(dfMouseEventArgs args)
	{
		if (MouseDown != null)
			MouseDown(this, args);
		Signal("OnMouseDown", this, args);
		if (!args.Used && Parent != null)
			Parent.OnMouseDown(args);
	}

	protected internal virtual void OnMouseUp(dfMouseEventArgs args)
	{
		if (MouseUp != null)
			MouseUp(this, args);
		Signal("OnMouseUp", this, args);
		if (!args.Used && Parent != null)
			Parent.OnMouseUp(args);
	}

	protected internal virtual void OnMouseEnter(dfMouseEventArgs args)
	{
		if (MouseEnter != null)
			MouseEnter(this, args);
		Signal("OnMouseEnter", this, args);
	}

	protected internal virtual void OnMouseLeave(dfMouseEventArgs args)
	{
		if (MouseLeave != null)
			MouseLeave(this, args);
		Signal("OnMouseLeave", this, args);
	}

	public void OnDragStart(dfDragEventArgs args)
	{
		if (DragStart != null)
			DragStart(this, args);
		Signal("OnDragStart", this, args);
	}

	public void OnDragEnd(dfDragEventArgs args)
	{
		if (DragEnd != null)
			DragEnd(this, args);
		Signal("OnDragEnd", this, args);
	}

	/// <summary>Applies the loaded language to the control and raises Localized.</summary>
	protected internal virtual void Localize()
	{
		if (Localized != null)
			Localized(this, new dfMouseEventArgs(this));
	}

	#endregion

	#region Signals

	/// <summary>
	/// Calls the method named eventName on each other enabled component of this GameObject whose
	/// parameters take the given arguments (all of them, the last one alone, or none).
	/// </summary>
	protected internal void Signal(string eventName, params object[] args)
	{
		foreach (var component in GetComponents<MonoBehaviour>())
		{
			if (component == null || component is dfControl || !component.enabled)
				continue;
			object[] callArgs;
			var method = FindHandler(component.GetType(), eventName, args, out callArgs);
			if (method == null)
				continue;
			try
			{
				method.Invoke(component, callArgs);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}

	/// <summary>Raises the property's changed event with the new value, then signals eventName with it.</summary>
	protected void RaiseChanged<T>(PropertyChangedEventHandler<T> handler, string eventName, T value)
	{
		if (handler != null)
			handler(this, value);
		Signal(eventName, this, value);
	}

	private static MethodInfo FindHandler(Type type, string name, object[] args, out object[] callArgs)
	{
		for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (method.Name != name)
					continue;
				var parameters = method.GetParameters();
				if (parameters.Length == 0)
					callArgs = new object[0];
				else if (parameters.Length == args.Length && parameters.Select((p, i) => Accepts(p, args[i])).All(a => a))
					callArgs = args;
				else if (parameters.Length == 1 && Accepts(parameters[0], args[args.Length - 1]))
					callArgs = new[] { args[args.Length - 1] };
				else
					continue;
				return method;
			}
		}
		callArgs = null;
		return null;
	}

	private static bool Accepts(ParameterInfo parameter, object value)
	{
		return value == null ? !parameter.ParameterType.IsValueType : parameter.ParameterType.IsInstanceOfType(value);
	}

	#endregion
}
