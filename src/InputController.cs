/*
 * Base component that turns input requests into hero actions and GUI responses, with the joystick
 * supplied by subclasses. Skill and item requests pass checks on the hero, the lock state and
 * targeting, then go to the input dispatcher taken from PlayerManager, while events tell listeners
 * about success or failure. An item whose skill needs a target is held in SlotWithSkillItem until
 * a draw gesture ends and UseItemOnDraw sends it. Escape closes the topmost dialog or menu in a
 * fixed priority order, guarded by a static flag shared by all instances. The controller stays
 * locked until RegisterEvents has subscribed the players-unlocked handler and that event fires.
 */
using System;
using UnityEngine;
using _GUI;
using Assets._Controller.Dispatcher;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Inventory.New;
using Assets._Manager;
using _GUI._Daikon.Item;
using _GUI._Daikon;
using _GUI._Daikon.HUD;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu;



public abstract class InputController : MonoBehaviour, IInputController
{
	/// <summary>
	/// Shared by every InputController instance and writable from outside; while true, Update
	/// ignores Escape presses until the key is released.
	/// </summary>
	private static bool						controlFocusUsed		= false;
	/// <summary>
	/// Starts true and is cleared only by the players-unlocked event; while set, skill activation,
	/// casting, teleport and ping are refused.
	/// </summary>
	protected				bool			isLocked				= true;
	/// <summary>
	/// Filled by the Hero getter only while it is null.
	/// </summary>
	protected				IHeroControllable	hero;
	protected				Skill			currentTargetSkill;
	/// <summary>
	/// Slot of an item whose active skill is waiting for a target; UseItemOnDraw sends it when a
	/// draw ends.
	/// </summary>
	protected				ItemSlot		slotWithSkillItem;
	protected				IHeroInputDispatcher			inputDispatcher;
	
	public event System.Action<int>      	onSkillActivate;
	public event System.Action<int>      	onSkillActivateFailed;
	public event System.Action<int>      	onSkillUpgrade;
	public event System.Action<int>      	onConsumableUse;
	public event System.Action<int>      	onConsumableUseFailed;
	public event System.Action				onSkillCast;
	public event System.Action				onTeleportCast;
	public event System.Action				onPingActivate;
	public event System.Action<Skill>		onCurrentTargetSkillSet;
	
	public static bool ControlFocusUsed
	{
		get
		{
			return controlFocusUsed;
		}
		set
		{
			controlFocusUsed = value;
		}
	}
	
	protected IHeroControllable		Hero
	{
		get
		{
			// Looked up only while the cache is null, so a missing PlayerManager or local hero
			// yields null and is retried on the next access.
			if( hero == null && PlayerManager.instance != null )
				hero = PlayerManager.instance.LocalHero;
			return( hero );
		}
	}
	
	protected IHeroInputDispatcher	InputDispatcher
	{
		get
		{
			// Cached on first non-null lookup, as with Hero.
			if( inputDispatcher == null )
			{
				inputDispatcher = PlayerManager.InputDispatcher;
			}
			return( inputDispatcher );
		}
	}

	public bool		IsLocked
	{
		get
		{
			return( isLocked );
		}
	}
	
	public Skill	CurrentTargetSkill
	{
		get
		{
			return( currentTargetSkill );
		}
		// Swapping the target skill moves the range circle from the old skill to the new one,
		// resizes the hero's clickable object and notifies listeners with the new value, which may
		// be null.
		set
		{
			if( currentTargetSkill != null )
				currentTargetSkill.SetCircleRangeVisibility( false );
			if( value != null )
				value.SetCircleRangeVisibility( true );

			currentTargetSkill	= value;
			if( Hero != null )
			{
				// Support and any-target skills restore the hero's clickable object to full scale;
				// any other value, including null, shrinks it to a near-zero scale, except for
				// spectators, where it is left as is.
				if(	currentTargetSkill != null && 
					( currentTargetSkill.Type == SkillType.TargetSupport || 
					  currentTargetSkill.Type == SkillType.TargetAny )
				)
					Hero.LocalEntity.clickableObject.transform.localScale = Vector3.one;
				else if( !Singleton<NetworkManager>.instance.Spectator)
					Hero.LocalEntity.clickableObject.transform.localScale = new Vector3( 0.0001f, 0.0001f, 0.0001f );
			}
			
			if( onCurrentTargetSkillSet != null )
				onCurrentTargetSkillSet( value );
		}
	}

	public ItemSlot		SlotWithSkillItem
	{
		get
		{
			return( slotWithSkillItem );
		}
		set
		{
			slotWithSkillItem = value;
		}
	}

	protected virtual void	Awake() 
	{
		// Starts deactivated and locked; InputManager.SwitchInputType calls Enable on whichever
		// controller it picks.
		Disable();
		isLocked = true;
	}

	protected virtual void	Start()	
	{}
	
	protected virtual void	Update()
	{
		// Skipped until the game state manager exists, since GameStateManager.Current is read
		// below.
		if(PersistentSingleton<GameStateManager>.instance == null)
			return;
		
		// Escape closes in-game elements while playing and menu elements otherwise; the handlers
		// set ControlFocusUsed so the same press is not acted on again.
		if(!InputController.ControlFocusUsed)
		{
			if(GameStateManager.Current.Type == GameStateType.PlayingGame)
			{
				if(UnityEngine.Input.GetKeyDown(KeyCode.Escape))
				{
					ToggleCurrentGameElement();
				}
			}
			else
			{
				if(UnityEngine.Input.GetKeyDown(KeyCode.Escape))
				{
					ToggleCurrentMenuElement();
				}
			}
		}
		
		// Releasing Escape clears the flag, so the next press is handled even if other code set
		// it.
		if(UnityEngine.Input.GetKeyUp(KeyCode.Escape))
		{
			InputController.ControlFocusUsed = false;
		}
	}

	/// <summary>
	/// Priority: a disposable dialog, then the options panel, then a disposable tutorial dialog,
	/// then the shop when no tutorial dialog shows; with none of these open, the last branch
	/// toggles the options panel. A visible dialog that cannot be dismissed stops the chain with no
	/// change.
	/// </summary>
	protected void ToggleCurrentGameElement()
	{
		if(UIDialog.instance.IsVisible)
		{
			if(UIDialog.instance.IsDisposable())
			{
				UIDialog.instance.Hide();
				InputController.ControlFocusUsed = true;
			}
		}
		else if(PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.IsVisible)
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.Toggle();
			InputController.ControlFocusUsed = true;
		}
		else if(UITutorialDialog.instance.IsVisible && UITutorialDialog.instance.IsDisposable())
		{
			UITutorialDialog.instance.CloseByKey();
			InputController.ControlFocusUsed = true;
		}
		else if(PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop.IsVisible
			&& !UITutorialDialog.instance.IsVisible)
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop.Hide();
			InputController.ControlFocusUsed = true;
		}
		else
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.Toggle();
			InputController.ControlFocusUsed = true;
		}
	}
	
	/// <summary>
	/// Same order as ToggleCurrentGameElement but with no fallback: when nothing is open, or the
	/// visible dialog or tutorial cannot be dismissed, nothing changes and the flag stays unset.
	/// </summary>
	protected void HideCurrentGameElement()
	{
		if(UIDialog.instance.IsVisible)
		{
			
			if(UIDialog.instance.IsDisposable())
			{
				UIDialog.instance.Hide();
				InputController.ControlFocusUsed = true;
			}
		}
		else if(PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.IsVisible)
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.Toggle();
			InputController.ControlFocusUsed = true;
		}
		else if(UITutorialDialog.instance.IsVisible)
		{
			if(UITutorialDialog.instance.IsDisposable())
			{
				UITutorialDialog.instance.CloseByKey();
				InputController.ControlFocusUsed = true;
			}
		}
		else if(PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop.IsVisible)
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop.Hide();
			InputController.ControlFocusUsed = true;
		}
	}
	
	/// <summary>
	/// Checks menu elements from the topmost popup down and handles only the first visible one. A
	/// visible dialog or tutorial dialog that is not disposable still ends the search without
	/// setting the flag, so Escape does not reach the screens below it.
	/// </summary>
	protected void ToggleCurrentMenuElement()
	{ 		
		if(UIWatchAdDialog.instance != null)
		{
			if(UIWatchAdDialog.instance.IsVisible)
			{
				UIWatchAdDialog.instance.Hide();
				InputController.ControlFocusUsed = true;
				return;
			}
		}
		if(UIDialog.instance != null)
		{
			if(UIDialog.instance.IsVisible)
			{
				if(UIDialog.instance.IsDisposable())
				{
					UIDialog.instance.Hide();
					InputController.ControlFocusUsed = true;
				}
				return;
			}
		}
	    if(UITutorialDialog.instance != null)
		{
			if(UITutorialDialog.instance.IsVisible)
			{
				if(UITutorialDialog.instance.IsDisposable())
				{
					UITutorialDialog.instance.CloseByKey();
					InputController.ControlFocusUsed = true;
				}
                return;
                
			}
		}
		if( UIFriendsGameTypeSelectDialog.instance != null &&
			UIFriendsGameTypeSelectDialog.instance.IsVisible )
		{
			UIFriendsGameTypeSelectDialog.instance.Hide();
			InputController.ControlFocusUsed = true;
			return;
		}

		// The connecting dialog is handled by which inner panel is showing: an open invitation is
		// rejected, and a cancelled search is cancelled.
		if( UIFriendsConnectingDialog.instance != null &&
			UIFriendsConnectingDialog.instance.IsVisible &&
			UIFriendsConnectingDialog.instance.InvitationPanel.IsVisible
		)
		{
			UIFriendsConnectingDialog.instance.Reject();
			InputController.ControlFocusUsed = true;
			return;
		}
		
		if( UIFriendsConnectingDialog.instance != null &&
			UIFriendsConnectingDialog.instance.IsVisible &&
			UIFriendsConnectingDialog.instance.SearchCancelledPanel.IsVisible
		)
		{
			UIFriendsConnectingDialog.instance.CancelGameSearch();
			InputController.ControlFocusUsed = true;
			return;
		}
		
		if( UIMiniFriendsMenu.instance != null &&
			UIMiniFriendsMenu.instance.MiniFriendsMenuContainer.IsVisible
		)
		{
			UIMiniFriendsMenu.instance.Close();
			InputController.ControlFocusUsed = true;
			return;
		}
	
		// The news, login and tutorial screens react to Escape by toggling their quit prompt.
		if( UINewsMenu.instance != null &&
			UINewsMenu.instance.IsVisible )
		{
			UINewsMenu.instance.ToggleQuitGame();
			InputController.ControlFocusUsed = true;
			return;
		}
		
		if( UILogin.instance != null &&
			UILogin.instance.IsVisible )
		{
			UILogin.instance.ToggleQuitGame();
			InputController.ControlFocusUsed = true;
			return;
		}
		
		if( UITutorial.instance != null &&
			UITutorial.instance.IsVisible )
		{
			UITutorial.instance.ToggleQuitGame();
			InputController.ControlFocusUsed = true;
			return;
		}

		// A visible reward dialog takes priority over the summary screen and takes Escape with no
		// action and without setting the flag.
		if( Assets._GUI._Daikon.Popup.UIRewardDialog.instance != null &&
			Assets._GUI._Daikon.Popup.UIRewardDialog.instance.IsVisible )
		{}
		else if( Assets._GUI._Daikon.Menu.Summary.UISummary.instance != null &&
			Assets._GUI._Daikon.Menu.Summary.UISummary.instance.IsVisible )
		{
			Assets._GUI._Daikon.Menu.Summary.UISummary.instance.Close();
			InputController.ControlFocusUsed = true;
		}
	}
	
	/*======================================================================	 */
	/* GENERAL																	 */
	/*======================================================================	 */
	
	#region GENERAL
	
	private void	OnPlayersUnlockedEvent()
	{
		// Subscribed in RegisterEvents; this is the only place the lock is released.
		isLocked = false;
	}
	
	public void	Enable()
	{
		if( !gameObject.activeSelf )
			gameObject.SetActive( true );
	}
	
	public void	Disable()
	{
		if( gameObject.activeSelf )
			gameObject.SetActive( false );
	}
	
	public	abstract	IJoystick	Joystick
	{
		get;
	}
	
	#endregion
	
	/*======================================================================	 */
	/* SKILLS																	 */
	/*======================================================================	 */
	
	#region SKILLS

	
	public bool IsSkillOnSlot(int index, int slot)
	{
		// Maps a hero skill index to one of three slots: indices 0 to 2 map to themselves, higher
		// ones to (index - 1) % 3. For example, index 3 gives slot 2, 4 gives slot 0 and 5 gives
		// slot 1.
		if (index < 3)
			return slot == index;

		return slot == (index - 1) % 3;
	}

	public  bool	IsSkillAvailable( int i )
	{
		return InputController.IsSkillAvailable(i, Hero);
	}
	
	/// <summary>
	/// A null hero is logged and treated as unavailable, and nothing is available in the AfterGame
	/// state; otherwise the hero's upgrade check decides.
	/// </summary>
	public static bool IsSkillAvailable( int i, IHeroControllable hero )
	{
		if (hero == null) 
		{
			Debug.LogError( "[InputController] Null selectedHero" );
			return false;
		}
		if ( GameStateManager.Current.Type == GameStateType.AfterGame)
			return false;

		return hero.CanSkillBeUpgraded( i );
	}
	
	
	/// <summary>
	/// Checks run in order: failed preconditions raise onSkillActivateFailed, a held draw pointer
	/// aborts silently, and pressing the key of the skill already being targeted cancels targeting.
	/// </summary>
	public void	ActivateSkill( int index )
	{
		if(		Hero == null							||
				!Hero.IsAlive							||
				isLocked								||
				Hero.State == EntityState.Teleport		)
		{
			if( onSkillActivateFailed != null )
				onSkillActivateFailed.Invoke( index );
			return;
		}
		
		if( Singleton<DrawSkillCatcher>.instance.IsPointerHeld ) 
			return;
		
		Skill	skill	= Skill.GetSkillForHero( index, Hero );
		if( skill.LocallyLocked )
		{
			if( onSkillActivateFailed != null )
				onSkillActivateFailed.Invoke( index );
			return;
		}

		// A skill whose id matches the hero's queued skill is refused.
		if( Hero.SkillInQueue != null && Hero.SkillInQueue.MyId == skill.MyId )
		{
			if( onSkillActivateFailed != null )
				onSkillActivateFailed.Invoke( index );
			return;
		}
		
		if( CurrentTargetSkill == skill )
		{
			CurrentTargetSkill = null;
			return;
		}	
		
		if( skill != null && !skill.IsActivable )
		{
			if( onSkillActivateFailed != null )
				onSkillActivateFailed.Invoke( index );
			return;
		}
		// Clears any pending target skill and item slot and resets the draw catcher before the new
		// activation.
		CurrentTargetSkill = null;
		SlotWithSkillItem = null;
		Singleton<DrawSkillCatcher>.instance.Reset();
		
		// For each of these energy types, a cost above Hero.Mana ends here without dispatching,
		// and listeners get onSkillActivate rather than the failed event. Example: a cost of 50
		// with 30 available returns at this check.
		if( Hero.SkillEnergyType == EnergyType.Mana || Hero.SkillEnergyType == EnergyType.Focus || Hero.SkillEnergyType == EnergyType.Stamina )
		{		
			if( skill.ManaCost > Hero.Mana )
			{
				if( onSkillActivate != null )
					onSkillActivate( index );
				return;
			}
		}
		
		if( Hero.SkillEnergyType == EnergyType.Leadership )
		{		
			if( skill.ManaCost > Hero.Mana )
			{
				if( onSkillActivate != null )
					onSkillActivate( index );
				return;
			}
		}
		
		if( Hero.SkillEnergyType == EnergyType.Rage )
		{			
			if( skill.ManaCost > Hero.Mana )
			{
				if( onSkillActivate != null )
					onSkillActivate( index );
				return;
			}
		}
		
		// Untargeted skills are dispatched at once with no parameters, except an aura whose
		// WorkTime is not positive.
		if( skill.TargetingType == Skill.TargetType.None )
		{
			if( SlotWithSkillItem != null && SlotWithSkillItem.Item != null )
			{
				InputDispatcher.UseItem( SlotWithSkillItem.ItemId, SlotWithSkillItem.Id, null );
				
				SlotWithSkillItem = null;
				CurrentTargetSkill = null;
			}
			else
			{
				if( skill.Type != SkillType.Aura || skill.WorkTime > 0 )
				{
					InputDispatcher.UseSkill( skill, (SkillParams)null );
					CurrentTargetSkill = null;
				}
			}
		}
		else
		{
			// An entity-targeted skill fires straight at the current selection only when it is an
			// enemy and the team rule below passes; otherwise the skill becomes CurrentTargetSkill
			// and waits for a target.
			if( skill.TargetingType == Skill.TargetType.Entity && 
				Singleton<SelectionManager>.instance.SelectedEntity != null &&
				Singleton<SelectionManager>.instance.IsSelectedEntityEnemy
			)
			{
				// Evaluated as (sameTeam == isSupport) || isAny: a skill that is not TargetSupport
				// needs an entity on another team, a support skill one on the hero's team, and
				// TargetAny accepts either. Example: another team and a non-support skill give
				// false == false, which is true.
				if( Singleton<SelectionManager>.instance.SelectedEntity.EntityTeam == Hero.EntityTeam
					== ( skill.Type == SkillType.TargetSupport ) || skill.Type == SkillType.TargetAny
				)
				{
					if( SlotWithSkillItem != null && SlotWithSkillItem.Item != null )
					{
						// The dispatcher's empty parameter set is filled with the selected entity
						// before the item is used.
						SkillParams	p			= InputDispatcher.EmptySkillParams;
						p.targetEntity			= Singleton<SelectionManager>.instance.SelectedEntity;
						InputDispatcher.UseItem( SlotWithSkillItem.ItemId, SlotWithSkillItem.Id, p );
						
						SlotWithSkillItem		= null;
						CurrentTargetSkill		= null;
					}
					else
					{
						InputDispatcher.UseSkill( skill, Singleton<SelectionManager>.instance.SelectedEntity );
						CurrentTargetSkill = null;
					}
				} else
					CurrentTargetSkill = skill;
			}
			else
				CurrentTargetSkill = skill;
		}
		
		// Reached both after dispatching and after entering targeting mode.
		if( onSkillActivate != null )
			onSkillActivate( index );
	}

	public void	UseConsumable( int index )
	{
		if( Hero == null )
			return;
		// The local entity is cast to Hero to reach its consumable inventory; the HUD entry at the
		// same index tells whether that button is active.
		var					consumable	= ((Hero)Hero.LocalEntity).ConsumableInventory;
		ItemSlot			slot		= (ItemSlot)consumable.GetSlot( index );
		HUDPlayerEquipmentItem item		= HUDConsumables.instance.consumablesList[index];
		// Inactive HUD entries, empty slots and a locked inventory return without raising any
		// event.
		if( item.IsActive == false || slot == null || slot.Item == null || consumable.ItemsLocked )
			return;
		
		Item i							= (Item)slot.Item;
		
		if( 	slot != null 
			&&	Hero.State != EntityState.Dead
			&&	HUDConsumables.instance.consumablesList[index].IsActive
		)
		{
			if(!HUDConsumables.instance.consumablesList[index].ButtonActivated)
			{
				// Items whose active skill needs a target toggle targeting mode: pressing again
				// while that skill is current clears it; otherwise it becomes current, with this
				// slot kept for UseItemOnDraw.
				if( 	slot != null 
					&&	slot.Item != null 
					&&	i != null
					&& 	i.ActiveSkill != null
					&&	i.ActiveSkill.TargetingType != Skill.TargetType.None
				)
				{
					// Refused when the item skill is locally locked or the same item is already
					// queued on the hero.
					if( !i.ActiveSkill.LocallyLocked &&
						( Hero.ItemInQueue == null || Hero.ItemInQueue != null && Hero.ItemInQueue.Id != i.Id ) 
					)
					{
						if( CurrentTargetSkill == i.ActiveSkill )
						{
							CurrentTargetSkill = null;
							SlotWithSkillItem = null;
						}
						else
						{
							CurrentTargetSkill = i.ActiveSkill;
							SlotWithSkillItem = slot;
						}
					}
					else
					{
						if( onConsumableUseFailed != null )
							onConsumableUseFailed( index );
					}
				}
				else if( InputDispatcher != null )
				{
					// Items without a targeted skill are used immediately, after the HUD updates
					// the buttons that hold this item.
					HUDConsumables.instance.ActivateButtonsWithItem( slot, slot.ItemId );
                    InputDispatcher.UseItem( slot.ItemId, slot.Id, null );
				}
			}
			else
			{
				if( onConsumableUseFailed != null )
					onConsumableUseFailed( index );
			}
		}
		else
		{
			if( onConsumableUseFailed != null )
				onConsumableUseFailed( index );
		}
		
		// Raised after every path past the early return, including the failure paths above.
		if( onConsumableUse != null )
			onConsumableUse( index );
	}
	
	/// <summary>
	/// Handler for the draw catcher's onDrawEnd. Untargeted skills get only the end point as their
	/// target position; others get the drawn start and end. SlotWithSkillItem is not cleared here.
	/// </summary>
	private void	UseItemOnDraw( Skill skill, Vector3 beg, Vector3 end )
	{
		if( skill == null || SlotWithSkillItem == null || SlotWithSkillItem.ItemId == null )
			return;
		
		SkillParams	p	= InputDispatcher.EmptySkillParams;
		
		if( skill.TargetingType == Skill.TargetType.None )
			p.targetPosition	= end;
		else
		{
			p.startPosition		= beg;
			p.endPosition		= end ;
		}
		
		InputDispatcher.UseItem( SlotWithSkillItem.ItemId, SlotWithSkillItem.Id, p );
	}
	
	/// <summary>
	/// Finds the first skill index that sits on the requested slot, raises onSkillUpgrade and asks
	/// the dispatcher to level that index. Example: slot 2 matches index 2 before index 3 is tried.
	/// </summary>
	public	void	UpgradeSkill( int index )
	{
		if( IsSkillAvailable( index ) )
		{
			for( int i = 0; i < Hero.GetSkillCount(); i++ )
			{
				if( IsSkillOnSlot( i, index ) )
				{
					if( onSkillUpgrade != null )
						onSkillUpgrade( index );
					PlayerManager.InputDispatcher.IncreaseSkillLvl( i );
					break;
				}
			}
		}
	}
	
	public void	CastSkill()
	{
		if( isLocked )
			return;
		
		if( onSkillCast != null )
			onSkillCast();
	}

	/// <summary>
	/// Teleport needs a living, unlocked hero that is neither silenced nor stunned; refusals raise
	/// no event.
	/// </summary>
	public void	CastTeleport()
	{
		if(	Hero == null			||
			!Hero.IsAlive			||
			isLocked				)
		{
			return;
		}
		
		if( Hero.IsSilenced			||
			Hero.IsStunned			)
		{
			return;
		}
		
		InputDispatcher.Teleport();
		if( onTeleportCast != null )
			onTeleportCast();
	}
	
	public void	ActivatePing()
	{
		if(	!Singleton<PingTargetManager>.instance.IsActivable ||
			isLocked				||
			Hero == null			||
			!Hero.IsAlive			)
			return;
		
		// Each call flips target catching on or off; the event fires only when it turns on.
		Singleton<PingTargetManager>.instance.IsCatchingTarget = !Singleton<PingTargetManager>.instance.IsCatchingTarget;
		if( Singleton<PingTargetManager>.instance.IsCatchingTarget &&
			onPingActivate != null
		)
			onPingActivate();
	}

	public void			ToggleTarget( EType type )
	{
		if( InputDispatcher == null )
			return;
		
		InputDispatcher.AttackNextTarget( type );
	}

	#endregion
	
	/*======================================================================	 */
	/* EVENTS																	 */
	/*======================================================================	 */
	
	#region EVENTS
	
	public	virtual void		RegisterEvents()
	{
		// Each subscription is skipped when its source does not exist yet; InputManager calls this
		// and UnregisterEvents when it switches controllers.
		if( Assets.game.GameManager.instance )
			Assets.game.GameManager.instance.onPlayersUnlockedEvent += OnPlayersUnlockedEvent;
		
		if( DrawSkillCatcher.instance )
			DrawSkillCatcher.instance.onDrawEnd				+= UseItemOnDraw;
	}

	public	virtual void		UnregisterEvents()
	{
		// Mirrors RegisterEvents, so a controller that has been switched out stops reacting to
		// unlocks and draws.
		if( Assets.game.GameManager.instance )
			Assets.game.GameManager.instance.onPlayersUnlockedEvent -= OnPlayersUnlockedEvent;
		
		if( DrawSkillCatcher.instance )
			DrawSkillCatcher.instance.onDrawEnd				-= UseItemOnDraw;
	}

	#endregion
	
	
	/*======================================================================	 */
}
