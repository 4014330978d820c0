/*
 * Abstract base for on-screen joysticks. Subclasses write position and raise the Down, Hold and Up
 * events. Enable subscribes private handlers that forward Hold and Up on a Move joystick to the
 * input dispatcher's OnJoystickMove. Disable resets the joystick, may notify the dispatcher,
 * unsubscribes and deactivates the GameObject. Because Awake disables it, every joystick starts
 * hidden until it is enabled or SetType is called.
 */
using UnityEngine;
using Assets._Manager;

public abstract class Joystick : MonoBehaviour, IJoystick
{
    [SerializeField]
    private bool isEnabled;
    
    protected Vector2 position = Vector2.zero;

    private JoystickType type;

    public JoystickType Type
    {
        get { return type; }
    }

	/// <summary>
	/// MoveDirection and TargetDirection both return the same position unless a subclass overrides
	/// them.
	/// </summary>
	public virtual Vector2 MoveDirection
	{
		get { return position; }
	}

	public virtual Vector2 TargetDirection
	{
		get { return position; }
	}

    public virtual bool CanMove
    {
        get
        {
            // Movement is allowed only while the camera centres on the character, no swipe
            // centering is active, no skill is being drawn and no ping target is being picked.
            return Singleton<CameraController>.instance.CharacterCentering
                   && !Singleton<CameraController>.instance.SwipeCenteringMode
                   && !Singleton<DrawSkillCatcher>.instance.IsDrawingSkillStarted
                   && !Singleton<PingTargetManager>.instance.IsCatchingTarget;
        }
    }

    public static bool CanCast
    {
        get
        {
            return Singleton<DrawSkillCatcher>.instance.IsDrawingSkill;
        }
    }

    public event System.Action eventJoystickUp;
	public event System.Action eventJoystickDown;
	public event System.Action eventJoystickHold;
	
	protected virtual void RaiseEventJoystickUp()
	{
		if (eventJoystickUp != null)
			eventJoystickUp();
	}
	
	protected virtual void RaiseEventJoystickDown()
	{
		if (eventJoystickDown != null)
			eventJoystickDown();
	}
	
	protected virtual void RaiseEventJoystickHold()
	{
		if (eventJoystickHold != null)
			eventJoystickHold();
	}

    public bool IsEnabled
    {
        // While the controller is locked this reads false even though the stored flag stays true,
        // so unlocking restores the joystick without another Enable.
        get { return isEnabled && !InputManager.Controller.IsLocked; }
        set
        {
            Debug.Log(Time.time + " JoyEnable: " + value);
            isEnabled = value;
            if(isEnabled)
                Enable();
            else
                Disable();
        }
    }

    public bool IsUsed
    {
        // Reads the stored flag directly, so a locked joystick with a nonzero position still
        // counts as used.
        get { return isEnabled && position != Vector2.zero; }
    }

    public void SetType(JoystickType type)
    {
        // Disabling first means Disable's Move notification uses the old type. Enable then
        // subscribes again under the new type.
        Disable();
        this.type = type;
        Enable();
    }

    public void Enable()
    {
        isEnabled = true;
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        // Each call adds the three handlers again, so calls must alternate with Disable to keep a
        // single subscription each.
        eventJoystickDown += OnJoysticDown;
        eventJoystickHold += OnJoysticHold;
        eventJoystickUp += OnJoysticUp;
    }
    
    public void Disable()
    {
        isEnabled = false;
        Reset();

        // After Reset the Move dispatcher is notified of the stop. The only case skipped is pad
        // input where the local hero has an attack target.
        if(PlayerManager.instance != null && Type == JoystickType.Move
            && (InputManager.InputType != InputType.Pad || PlayerManager.instance.LocalHero == null || PlayerManager.instance.LocalHero.AttackTarget == null))
            if(PlayerManager.InputDispatcher != null)
		        PlayerManager.InputDispatcher.OnJoystickMove();

        eventJoystickDown -= OnJoysticDown;
        eventJoystickHold -= OnJoysticHold;
        eventJoystickUp -= OnJoysticUp;

        if (gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    private void OnJoysticDown()
    {
    }

    private void OnJoysticHold()
    {
        if (Type == JoystickType.Move)
		    PlayerManager.InputDispatcher.OnJoystickMove();
    }

    private void OnJoysticUp()
    {
        // Resetting first means position is already zero when the dispatcher is told.
        Reset();
        if (Type == JoystickType.Move)
			PlayerManager.InputDispatcher.OnJoystickMove();
    }

    public virtual void Init()
    {
    }
    
    public virtual void Reset()
    {
        position = Vector2.zero;
    }

    public void OnEnable()
    {
        // Unity calls this when Enable activates the GameObject, so Init and Reset run on every
        // activation.
        Init();
        Reset();
    }

    protected virtual void Awake()
    {
        Disable();
    }

	protected virtual void Update()
	{
		// Input is cleared when there is no player manager, no local hero or no dispatcher, when
		// the hero is dead, or after the game.
		if (Singleton<PlayerManager>.instance == null || Singleton<PlayerManager>.instance.LocalHero == null || Singleton<PlayerManager>.instance.LocalHero.State == Assets._Controllable.BasicEntity.EntityState.Dead || PlayerManager.InputDispatcher == null || GameStateManager.Current.Type == GameStateType.AfterGame)
		{
            Reset();
        }
        if (Singleton<PlayerManager>.instance != null && Singleton<PlayerManager>.instance.LocalHero != null && Singleton<PlayerManager>.instance.LocalHero.IsConfused && position != Vector2.zero)
        {
            // A confused hero gets a random direction inside the unit circle every frame while the
            // joystick is pushed.
            position = UnityEngine.Random.insideUnitCircle;
        }
	}

}
