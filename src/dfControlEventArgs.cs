using UnityEngine;

/// <summary>
/// Defines the portion of the UnityEngine.Event instance that are relevant
/// to control-specific events
/// </summary>
public class dfControlEventArgs
{

	internal dfControlEventArgs(dfControl Target)
	{
		this.Source = Target;
	}

	public dfControl Source { get; internal set; }
	public bool Used { get; private set; }

	/// <summary>
	/// Marks the event as handled; it cannot be reset to false from outside.
	/// </summary>
	public void Use()
	{
		this.Used = true;
	}

}
