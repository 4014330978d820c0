// Stand-in for the Daikon Forge GUI library's managers: dfGUIManager (the root of one GUI, its
// screen mapping and the focus) and dfInputManager (which delivers the mouse to the controls); the
// library is not served by any registry. There is no renderer and no pointer: a click is delivered to
// a control (or to a control found by name) with ClickControl, through the same checks and events as
// a press of the mouse on it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dfGUIManager : MonoBehaviour
{
	private static readonly List<dfGUIManager> activeManagers = new List<dfGUIManager>();
	private static dfControl focusControl;

	[SerializeField] protected int fixedWidth = 1024;
	[SerializeField] protected int fixedHeight = 768;
	[SerializeField] protected Camera renderCamera;

	/// <summary>The managers that are enabled.</summary>
	public static IEnumerable<dfGUIManager> ActiveManagers
	{
		get { return activeManagers; }
	}

	protected virtual void OnEnable()
	{
		if (!activeManagers.Contains(this))
			activeManagers.Add(this);
	}

	protected virtual void OnDisable()
	{
		activeManagers.Remove(this);
	}

	/// <summary>The width of the GUI in GUI pixels at the design resolution.</summary>
	public int FixedWidth
	{
		get { return fixedWidth; }
		set { fixedWidth = value; }
	}

	/// <summary>The height of the GUI in GUI pixels; the screen's height maps onto it.</summary>
	public int FixedHeight
	{
		get { return fixedHeight; }
		set { fixedHeight = value; }
	}

	public Camera RenderCamera
	{
		get
		{
			if (renderCamera == null)
				renderCamera = GetComponentInChildren<Camera>();
			return renderCamera;
		}
		set { renderCamera = value; }
	}

	/// <summary>World units per GUI pixel: the GUI is two units high.</summary>
	public float PixelsToUnits()
	{
		return 2f / fixedHeight;
	}

	/// <summary>Screen pixels per GUI pixel.</summary>
	internal float GuiToScreenScale()
	{
		return Screen.height > 0 ? (float)Screen.height / fixedHeight : 1f;
	}

	/// <summary>The size of the screen in GUI pixels.</summary>
	public Vector2 GetScreenSize()
	{
		if (Screen.height <= 0)
			return new Vector2(fixedWidth, fixedHeight);
		return new Vector2(Screen.width / GuiToScreenScale(), fixedHeight);
	}

	/// <summary>Screen pixels (y upwards) to GUI pixels (y downwards).</summary>
	public Vector2 ScreenToGui(Vector2 position)
	{
		float scale = GuiToScreenScale();
		return new Vector2(position.x / scale, (Screen.height - position.y) / scale);
	}

	/// <summary>A world point, as the main camera sees it, in GUI pixels.</summary>
	public Vector2 WorldPointToGUI(Vector3 worldPoint)
	{
		var camera = Camera.main;
		if (camera == null)
			return Vector2.zero;
		return ScreenToGui(camera.WorldToScreenPoint(worldPoint));
	}

	/// <summary>Rendering, and suspending it, does nothing: there is no renderer.</summary>
	public void SuspendRendering()
	{
	}

	public void ResumeRendering()
	{
	}

	public void Render()
	{
	}

	public static dfControl GetFocusedControl()
	{
		return focusControl;
	}

	/// <summary>
	/// Moves the focus: LostFocus on the old control, then LeaveFocus on each control that no longer
	/// contains the focus, GotFocus on the new one and EnterFocus on each control that now contains it.
	/// </summary>
	public static void SetFocus(dfControl control)
	{
		var previous = focusControl;
		if (previous == control)
			return;
		focusControl = control;
		var before = Chain(previous);
		var after = Chain(control);
		if (previous != null)
		{
			var args = new dfFocusEventArgs(previous, control, previous);
			previous.OnLostFocus(args);
			foreach (var left in before.Where(c => !after.Contains(c)))
				left.OnLeaveFocus(args);
		}
		if (control != null)
		{
			var args = new dfFocusEventArgs(control, control, previous);
			control.OnGotFocus(args);
			foreach (var entered in after.Where(c => !before.Contains(c)))
				entered.OnEnterFocus(args);
		}
	}

	private static List<dfControl> Chain(dfControl control)
	{
		var chain = new List<dfControl>();
		for (; control != null; control = control.Parent)
			chain.Add(control);
		return chain;
	}
}

public class dfInputManager : MonoBehaviour
{
	/// <summary>While not empty, only these controls (and the permanent ones) receive input.</summary>
	public static List<dfControl> AllowedForEventControls = new List<dfControl>();

	/// <summary>Controls that receive input even while AllowedForEventControls restricts it.</summary>
	public static List<dfControl> PermAllowedForEventControls = new List<dfControl>();

	[SerializeField] protected bool useMouse = true;
	[SerializeField] protected bool useTouch = true;
	[SerializeField] protected Camera renderCamera;

	public static dfControl ControlUnderMouse { get; private set; }

	public bool UseMouse
	{
		get { return useMouse; }
		set { useMouse = value; }
	}

	public bool UseTouch
	{
		get { return useTouch; }
		set { useTouch = value; }
	}

	public Camera RenderCamera
	{
		get
		{
			if (renderCamera == null)
			{
				var manager = GetComponent<dfGUIManager>();
				renderCamera = manager != null ? manager.RenderCamera : GetComponentInChildren<Camera>();
			}
			return renderCamera;
		}
		set { renderCamera = value; }
	}

	/// <summary>Whether the input restriction lets the control receive input.</summary>
	public static bool IsAllowed(dfControl control)
	{
		return AllowedForEventControls.Count == 0 || AllowedForEventControls.Contains(control) || PermAllowedForEventControls.Contains(control);
	}

	/// <summary>Clicks the visible control of that GameObject name; false when none took the click.</summary>
	public static bool ClickControl(string controlName)
	{
		var controls = FindObjectsOfType<dfControl>().Where(c => c.name == controlName).ToList();
		var control = controls.FirstOrDefault(c => c.IsVisible) ?? controls.FirstOrDefault();
		return control != null && ClickControl(control);
	}

	/// <summary>
	/// Presses and releases the mouse on the control, as on a tap: the nearest interactive control
	/// (the control or a parent) gets MouseEnter, the focus when it takes it, MouseDown, MouseUp, Click
	/// and MouseLeave. Nothing happens (false) when that control is hidden, disabled or not allowed,
	/// or when the input manager of its GUI uses neither mouse nor touch.
	/// </summary>
	public static bool ClickControl(dfControl control)
	{
		while (control != null && !control.IsInteractive)
			control = control.Parent;
		if (control == null || !control.IsVisible || !control.IsEnabled || !IsAllowed(control))
			return false;
		var manager = control.GetManager();
		var input = manager != null ? manager.GetComponent<dfInputManager>() : null;
		if (input != null && (!input.enabled || !(input.useMouse || input.useTouch)))
			return false;

		var position = control.GetScreenRect().center;
		var previous = ControlUnderMouse;
		if (previous != control)
		{
			if (previous != null)
				previous.OnMouseLeave(new dfMouseEventArgs(previous, dfMouseButtons.None, 0, new Ray(), position, 0f));
			ControlUnderMouse = control;
			control.OnMouseEnter(new dfMouseEventArgs(control, dfMouseButtons.None, 0, new Ray(), position, 0f));
		}
		if (control.AutoFocus)
			control.Focus();
		control.OnMouseDown(new dfMouseEventArgs(control, dfMouseButtons.Left, 1, new Ray(), position, 0f));
		control.OnMouseUp(new dfMouseEventArgs(control, dfMouseButtons.Left, 1, new Ray(), position, 0f));
		control.OnClick(new dfMouseEventArgs(control, dfMouseButtons.Left, 1, new Ray(), position, 0f));
		if (ControlUnderMouse == control)
		{
			ControlUnderMouse = null;
			control.OnMouseLeave(new dfMouseEventArgs(control, dfMouseButtons.None, 0, new Ray(), position, 0f));
		}
		return true;
	}
}
