/*
 * Tracks which HUD menu of the game layout is shown, switching menus by state and remembering the
 * previous state. It also registers a "showdamage" debug console command that toggles a static
 * flag.
 */
#define DEBUG_CONSOLE

using _GUI._Daikon.HUD;
using UnityEngine;

public class HUDManager : PersistentSingleton<HUDManager>
{	
	private HUDMenu currentHUDMenu;
	private HUDMenuState currentState;
	public HUDMenuState CurrentState { get { return currentState; } }
	
	private HUDMenuState previousState;
	public HUDMenuState PreviousState { get { return previousState; } }

	public HUDMenu CurrentHUDMenu { get { return currentHUDMenu; } }

	public static bool HUDShowRecievedDamage;

	public void Start()
	{
		HUDShowRecievedDamage = false;
		DebugConsole.RegisterCommand("showdamage", ShowHUDDamage);
	}

	/// <summary>
	/// Console handler: flips the flag and returns a status string for the console to print, such
	/// as "Show damage: True".
	/// </summary>
	static object ShowHUDDamage(string[] args)
	{
		HUDShowRecievedDamage = !HUDShowRecievedDamage;

		return "Show damage: " + HUDShowRecievedDamage;
	}

	/// <summary>
	/// Makes the game layout visible first, so the new menu is not shown inside a hidden layout.
	/// </summary>
	public void SelectState(HUDMenuState state)
	{
		if (!GUIManager.instance.GameLayout.IsVisible)
		{
			GUIManager.instance.GameLayout.Show();
		}
		
		// The previous state is recorded even when the same state is selected again.
		previousState = currentState;
		currentState = state;

		if (currentHUDMenu != null)
			currentHUDMenu.Hide();

		// A state with no menu leaves currentHUDMenu null, so Enable and Disable then do nothing.
		currentHUDMenu = GUIManager.instance.GameLayout.GetHUDMenu(state);
		
		if (currentHUDMenu != null)
			currentHUDMenu.Show();
	}
	
	public void Enable()
	{
		if (currentHUDMenu != null)
			currentHUDMenu.Show();
	}
	
	public void Disable()
	{
		if (currentHUDMenu != null)
			currentHUDMenu.Hide();
	}
}
