using UnityEngine;

/// <summary>
/// Defines the portion of the UnityEngine.Event instance that are relevant
/// to control-specific events.
/// </summary>
public class dfMouseEventArgs : dfControlEventArgs
{

	/// <summary>
	/// Builds a fully specified mouse event; the ray is the world ray for this event, while the
	/// location is relative to the source control.
	/// </summary>
	public dfMouseEventArgs(dfControl Source, dfMouseButtons button, int clicks, Ray ray, Vector2 location, float wheel) : base(Source)
	{
		this.Buttons = button;
		this.Clicks = clicks;
		this.Position = location;
		this.WheelDelta = wheel;
		this.Ray = ray;
	}

	/// <summary>
	/// Leaves every field at zero or None and keeps the default Ray, for events that carry no mouse
	/// state.
	/// </summary>
	public dfMouseEventArgs(dfControl Source) : base(Source)
	{
		this.Buttons = dfMouseButtons.None;
		this.Clicks = 0;
		this.Position = new Vector2(0f, 0f);
		this.WheelDelta = 0f;
	}

	/// <summary>
	/// Gets mouse buttons associated with the action represented by this event
	/// </summary>
	public dfMouseButtons Buttons { get; private set; }

	/// <summary>
	/// Gets the number of clicks associated with this event.
	/// </summary>
	public int Clicks { get; private set; }

	/// <summary>
	/// Gets the change in wheel position associated with this event
	/// </summary>
	public float WheelDelta { get; private set; }

	/// <summary>
	/// Gets or sets the move delta.
	/// </summary>
	public Vector2 MoveDelta { get; set; }

	/// <summary>
	/// Gets or sets the absolute position of the mouse in coordinates relative to 
	/// the control in which the event originated.
	/// </summary>
	public Vector2 Position { get; set; }

	/// <summary>
	/// Gets the world ray associated with this mouse event.
	/// </summary>
	public Ray Ray { get; set; }

}
