using UnityEngine;

/// <summary>
/// Basic implementation of an IGameState
/// </summary>
public class GameState : MonoBehaviour, IGameState
{
	public bool
	IsActive { get; private set; }

	/// <summary>
	/// Logic events are registered before the state turns on, so nothing is missed once it is
	/// active.
	/// </summary>
	public
	virtual
	void
	EnterLogic()
	{
		RegisterLogicEvents();
		EnableState ();
	}

	public
	virtual
	void
	ExitLogic()
	{
		UnregisterLogicEvents();
		DisableState();
	}

	public
	virtual
	void
	EnterGUI()
	{
		RegisterGUIEvents();
	}

	public
	virtual
	void 
	ExitGUI()
	{
		UnregisterGUIEvents();
	}

	/// <summary>
	/// Register to logic events
	/// </summary>
	protected
	virtual
	void
	RegisterLogicEvents()
	{
	}
	
	/// <summary>
	/// Unregister from logic events
	/// </summary>
	protected
	virtual
	void
	UnregisterLogicEvents()
	{
	}
	
	/// <summary>
	/// Register to GUI events
	/// </summary>
	protected 
	virtual 
	void
	RegisterGUIEvents()
	{
	}
	
	/// <summary>
	/// Unregister from GUI events
	/// </summary>
	protected 
	virtual 
	void
	UnregisterGUIEvents()
	{
	}
	
	// MonoBehaviour virtuals
	protected
	virtual
	void
	Awake()
	{
		// States begin inactive and their object off until EnterLogic.
		DisableState();
	}

	protected
	virtual
	void
	EnableState()
	{
		IsActive = true;
		// In-case we try to use this for a non-game object
		if (this != null)
		{
			gameObject.SetActive(IsActive);
		}
	}

	protected
	virtual
	void
	DisableState()
	{
		IsActive = false;
		// In-case we try to use this for a non-game object
		if (this != null)
		{
			gameObject.SetActive(IsActive);
		}
	}

	protected
	void
	OnDestroy()
	{
		// Only GUI events are removed on destroy; logic events depend on ExitLogic.
		UnregisterGUIEvents();
	}
}
