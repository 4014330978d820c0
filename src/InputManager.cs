/*
 * Chooses between three scene-assigned input controllers (mouse, touch, pad) and holds the active
 * controller, its pointer side and the movement mode in static fields. Switching tears down the
 * previous controller's events and HUD skill bindings before it enables and wires up the new one,
 * and listeners are told of each change. On start it picks touch with tap movement. Each frame, on
 * TV or pad-capable platforms, it moves to pad when one appears and back to touch when it goes.
 * Debug console commands can force a type.
 */
using System;
using UnityEngine;


public enum InputType
{
	Mouse,
	Touch,
	Pad
}

public enum MovementType
{
	Tap,
	Joystick
}

public class InputManager : Singleton<InputManager>
{
	public static event System.Action< InputType >	onInputTypeChanged;
	public static event System.Action< MovementType > onMovementTypeChanged;
	
	public MouseController	mouseController;
	public TouchController	touchController;
	public PadController	padController;

	public static IInputController	Controller;
	public static InputType			InputType;
	public static MovementType		MovementType;
	public static PointerController	PointerController;

	
	/// <summary>
	/// Order matters: the old controller is unregistered while InputType still holds the old type,
	/// because the camera, draw catcher and ping manager unregister by type; the new type is stored
	/// before RegisterEvents for the same reason.
	/// </summary>
	public static void SwitchInputType( InputType type )
	{
		if( Controller != null )
		{
			Controller.Disable();
			Controller.Joystick.Disable();
			UnregisterEvents();
			if( PersistentSingleton< GUIManager >.instance != null )
			{
				if(PersistentSingleton< GUIManager >.instance.GameLayout != null)
				{
					PersistentSingleton< GUIManager >.instance.GameLayout.HUDSkills.OnDisable();
				}
			}
		}
		
		switch( type )
		{
		case InputType.Mouse :
			Controller			= Singleton< InputManager >.instance.mouseController;
			PointerController	= Singleton< InputManager >.instance.mouseController;
			break;
		case InputType.Touch :
			Controller			= Singleton< InputManager >.instance.touchController;
			PointerController	= Singleton< InputManager >.instance.touchController;
			break;
		case InputType.Pad :
			Controller			= Singleton< InputManager >.instance.padController;
			// Pad input has no pointer controller, so PointerController is null while a pad is in
			// use.
			PointerController	= null;
			break;
		}
		
		InputType = type;
		Controller.Enable();
		// The stored movement type decides whether the new controller's joystick starts enabled.
		if( MovementType == MovementType.Joystick )
			Controller.Joystick.Enable();
		RegisterEvents();
		if( PersistentSingleton< GUIManager >.instance != null )
		{
			if( PersistentSingleton< GUIManager >.instance.GameLayout != null )
			{
				PersistentSingleton< GUIManager >.instance.GameLayout.HUDSkills.OnEnable();
			}
		}
		
		if( onInputTypeChanged != null )
			onInputTypeChanged(InputType);
	}
	public static void RegisterEvents() 
	{
		if( CameraController.instance )
			CameraController.instance.RegisterEvents( InputType );
		if( DrawSkillCatcher.instance )
			DrawSkillCatcher.instance.RegisterEvents( InputType );
		if( PingTargetManager.instance != null )
			PingTargetManager.instance.RegisterEvents( InputType );
		// Called without a null check, so Controller must be set before this runs.
		InputManager.Controller.RegisterEvents();
	}
	public static void UnregisterEvents()
	{
		if( CameraController.instance )
			CameraController.instance.UnregisterEvents( InputType );
		if( DrawSkillCatcher.instance )
			DrawSkillCatcher.instance.UnregisterEvents( InputType );
		if( PingTargetManager.instance != null )
			PingTargetManager.instance.UnregisterEvents( InputType );
		InputManager.Controller.UnregisterEvents();
	}
	
	
	public static void SwitchMovementType( MovementType type )
	{
		if( Controller != null )
		{
			switch( type )
			{
			case MovementType.Joystick :				
				Controller.Joystick.Enable();
				break;
			case MovementType.Tap :				
				Controller.Joystick.Disable();
				break;
			}
		}
		// Stored even without a controller; the next SwitchInputType applies it to the joystick.
		MovementType = type;
		
		if ( onMovementTypeChanged != null )
			onMovementTypeChanged( MovementType );
	}
	
	protected override void OnDestroy()
	{
		if( Controller != null )
			Controller.UnregisterEvents();
		
		UnregisterCommands();
		
		// Static fields outlive this object, so they are cleared to drop references to its
		// controllers.
		Controller			= null;
		PointerController	= null;
		
		base.OnDestroy();
	}
	

	private void Start()
	{
		// Touch with tap movement is the default until a pad is detected.
		SwitchInputType( InputType.Touch );
		SwitchMovementType( MovementType.Tap );
		RegisterCommands();
	}

	private void Update()
	{
		// Pad detection runs only on TV or pad-capable platforms and always switches input and
		// movement type together.
		if( ( UpdateManager.instance.IsForTV || UpdateManager.instance.IsPadSupported )
		)
		{
			if( InputType == InputType.Mouse || InputType == InputType.Touch )
			{
				if( PadController.IsPadFound() )
				{
					SwitchInputType( InputType.Pad );
					SwitchMovementType( MovementType.Joystick );
				}
			}
			else if( InputType == InputType.Pad && ! PadController.IsPadFound() )
			{
				SwitchInputType( InputType.Touch );
				SwitchMovementType( MovementType.Tap );
			}
		}
	}

#region CONSOLE

	public static void RegisterCommands()
	{
		if (DebugConsole.instance == null)
		{
			return;
		}

		// Each command switches the input type and returns a short status string for the console.
		DebugConsole.RegisterCommand("inputMouse", EnableMouse);
		DebugConsole.RegisterCommand("inputTouch", EnableTouch);
		DebugConsole.RegisterCommand("inputPad", EnablePad);
		if (CameraController.instance != null)
		{
			DebugConsole.RegisterCommand("lookAtPlayer", CameraController.CMDLookAtPlayer);
			DebugConsole.RegisterCommand("camrecord", ConsoleCommands.CameraRecordController);
		}
	}

	public static void UnregisterCommands()
	{
		if (DebugConsole.instance == null)
		{
			return;
		}
		
		DebugConsole.UnRegisterCommand("inputMouse");
		DebugConsole.UnRegisterCommand("inputTouch");
		DebugConsole.UnRegisterCommand("inputPad");
		if (CameraController.instance != null)
		{
			DebugConsole.UnRegisterCommand("lookAtPlayer");
			DebugConsole.UnRegisterCommand("camrecord");
		}
	}
	private static object EnableMouse(string[] args)
	{
		SwitchInputType(InputType.Mouse);
		return "Input: mouse";
	}

	private static object EnableTouch(string[] args)
	{
		SwitchInputType(InputType.Touch);
		return "Input: touch";
	}

	private static object EnablePad(string[] args)
	{
		SwitchInputType(InputType.Pad);
		return "Input: pad";
	}


#endregion

	private void OnLevelWasLoaded( int level )
	{
		// Clears the global click block after every level load.
		ClickableObject.BlockAllClicks = false;
	}
}
