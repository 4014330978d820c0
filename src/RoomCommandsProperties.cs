/// <summary>
/// Summary description for RoomCommandsProperties
/// </summary>
public class RoomCommandsProperties
{
	/// <summary>
	/// This is the key to message "team" in room properties
	/// </summary>
	public const byte TEAM = 1;

	/// <summary>
	/// This is the key to message "slot" in room properties
	/// </summary>
	public const byte SLOT = 2;

	/// <summary>
	/// This is the key to message "character" in room properties
	/// </summary>
	public const byte CHARACTER = 3;

	/// <summary>
	/// This is the key to message "available heroes" in room properties
	/// </summary>
	public const byte AVAILABLE_HEROES = 4;

	/// <summary>
	/// This is the key to message "time laodstart" in room properties
	/// </summary>
	public const byte TIME_LOADSTARTS = 5;

	/// <summary>
	/// This is the key to message "bot" in room properties
	/// </summary>
	public const byte SEND_BOTS = 0xF4;
}
