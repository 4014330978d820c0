using UnityEngine;

/// <summary>
/// Defines the portion of the UnityEngine.Event instance that are relevant
/// to key-related events in the DF GUI system.
/// </summary>
public class dfKeyEventArgs : dfControlEventArgs
{

	/// <summary>
	/// Character is not set here and stays at its default until assigned.
	/// </summary>
	internal dfKeyEventArgs(dfControl source, KeyCode Key, bool Control, bool Shift, bool Alt) : base(source)
	{
		this.KeyCode = Key;
		this.Control = Control;
		this.Shift = Shift;
		this.Alt = Alt;
	}

	public KeyCode KeyCode { get; set; }
	public char Character { get; set; }
	public bool Control { get; set; }
	public bool Shift { get; set; }
	public bool Alt { get; set; }

	public override string ToString()
	{
		// The character is left out of this text.
		return string.Format("Key: {0}, Control: {1}, Shift: {2}, Alt: {3}", KeyCode, Control, Shift, Alt);
	}

}
