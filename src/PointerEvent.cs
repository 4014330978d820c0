/*
 * Holds one recorded pointer sample: its phase, screen position and time. It has a readable string
 * form that replay logs.
 */
using UnityEngine;

public class PointerEvent
{
	public PointerPhase phase;
	public  Vector2 position;
	public	float time;
	
	public PointerEvent()
	{
	}
	
	public PointerEvent(PointerPhase _phase, Vector2 _position, float _time)
	{
		phase = _phase;
		position = _position;
		time = _time;
	}
	
	public override string ToString ()
	{
		// The time field is left out of the text.
		return "Phase: " + System.Enum.GetName(typeof(PointerPhase),phase) + ", position: " + position.ToString();
	}
}
