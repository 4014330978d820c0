/*
 * Carries a quest event's kind together with an untyped payload object.
 */
using UnityEngine;

public class QuestEvent
{
	public EventType type;
	public object value;

	public QuestEvent(EventType type, object val)
	{
		this.type = type;
		value = val;
	}

	public enum EventType
	{
		CaptureTower,
		RebuildBalist
	}
}
