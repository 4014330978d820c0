/*
 * Turns up to four joysticks into per-slot snapshots of buttons, sticks and triggers, and drives
 * game actions from them each frame. Update first copies every snapshot into the previous-frame
 * array. For each active pad it then picks a reader by the device name Unity reports, starts hold
 * timers and applies dead zones. It then sends the pad's edges to shop navigation, combat or menu
 * handling, depending on the game state. Pressed and released queries compare the fresh reading
 * with the copy taken at the start of the same Update, so an edge lasts one Update. Hold
 * coroutines fire OnHoldStart after HoldTime and OnHoldRelease on release, while quadtree queries
 * around the hero pick, follow and drop the selected enemy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Assets;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._GUI;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Assets.game;
using UnityEngine;
using DebugCommand = DebugConsole.DebugCommand;

/// <summary>
/// Pad-specific InputController. It exposes its joystick through the Joystick override, hooks
/// console and game-start events through RegisterEvents, and keeps all pad state per slot in the
/// two snapshot arrays.
/// </summary>
public class PadController : InputController {
   /// <summary>
   /// Fixed capacity of the snapshot arrays. Start and Update clamp the active pad count to this,
   /// so a fifth reported joystick is never read.
   /// </summary>
   static int mMAXCONTROLLERS = 4;
   /// <summary>
   /// Name fragments matched against Input.GetJoystickNames. IsPadFound tests every entry ignoring
   /// case. Update maps entries 0 to 4 to reader methods by index, so reordering this array changes
   /// which reader a pad gets.
   /// </summary>
   public static string[] mPADS = new[] {
                                           "BOX 360"                       ,
                                           "Logitech RumblePad 2 USB"      ,
                                           "NVIDIA Corporation NVIDIA Controller"  ,
                                           "Gamepad"       ,
                                           "Amazon Fire Game Controller",
                                           "NVIDIA Controller v01.03"
                                       };

   public PadJoystick joystick;
   public int editorInspectorUpdate;

   /// <summary>
   /// Number of slots in use this frame: the smaller of the reported joystick count and
   /// mMAXCONTROLLERS. Every any-pad query loops over only this many slots, and it stays 0 until
   /// Start runs.
   /// </summary>
   int mActivePadCount = 0;
   /// <summary>
   /// Current-frame state per slot, indexed by the joystick's position in Input.GetJoystickNames.
   /// Slot i is read from Unity joystick i + 1.
   /// </summary>
   PadScheme[] mPadData;
   /// <summary>
   /// Copy of mPadData taken at the top of Update, before the readers overwrite mPadData. The edge
   /// queries and the hold tracking compare the two.
   /// </summary>
   PadScheme[] mPadDataOld;
   /// <summary>
   /// Names from the latest refresh. The array can be longer than mActivePadCount, and only its
   /// first mActivePadCount entries are used.
   /// </summary>
   string[] mPadName;

   /// <summary>
   /// Analog channels. LT and RT return the trigger values stored as leftTop and rightTop; the
   /// other four return stick axes.
   /// </summary>
   public enum ControllerAnalogs {
      LEFTX,
      LEFTY,
      RIGHTX,
      RIGHTY,
      LT,
      RT,
   }

   /// <summary>
   /// Logical buttons shared by every pad layout. NONE is the default value and has no case in the
   /// query switches, so it always reads as up. LTRIGGER and RTRIGGER are derived from the trigger
   /// analogs with a 0.5 threshold.
   /// </summary>
   public enum ControllerButtons {
      NONE,
      BUTX, BUTY, BUTA, BUTB,
      UP, DOWN, LEFT, RIGHT,
      LEFTSTICK_UP, LEFTSTICK_DOWN, LEFTSTICK_LEFT, LEFTSTICK_RIGHT,
      RIGHTSTICK_UP, RIGHTSTICK_DOWN, RIGHTSTICK_LEFT, RIGHTSTICK_RIGHT,
      LB, RB,
      BACK, START,
      LTRIGGER, RTRIGGER
   }

   /// <summary>
   /// Exposes the public joystick field as the base class's IJoystick.
   /// </summary>
   public override IJoystick Joystick {
      get { return joystick; }
   }

   /// <summary>
   /// Compares every reported joystick name with every mPADS entry, ignoring case, and does not
   /// stop at the first hit. Example: a reported name 'Wireless box 360 pad' lowercases to contain
   /// 'box 360', so the result is true. It is static, so it works without an instance and before
   /// Start.
   /// </summary>
   public static bool IsPadFound() {
      bool found = false;

      string[] joystickNames = Input.GetJoystickNames();
      for ( int i = 0; i < joystickNames.Length; i++ ) {
         for ( int j = 0; j < mPADS.Length; j++ ) {
            if ( joystickNames[i].ToLower().Contains( mPADS[j].ToLower() ) ) {
               found = true;
            }
         }
      }

      return found;
   }

   /// <summary>
   /// Stopping all coroutines ends any pending attack or hold wait. isConstantAttackStarted must be
   /// reset with them; otherwise the held-X branch would treat a constant attack as still queued
   /// and never start a new one.
   /// </summary>
   public void OnDisable() {
      StopAllCoroutines();
      isConstantAttackStarted = false;
   }

   /// <summary>
   /// Created in Awake so the list exists before the first Update, which starts hold coroutines
   /// that modify it.
   /// </summary>
   protected override void Awake() {
      base.Awake();
      _holdButtons = new List<ControllerButtons>();
   }

   protected override void Start() {
      base.Start();

      // Both arrays get fresh schemes for all four slots, not only the active ones, so a pad that
      // connects later already has a current and a previous-frame state.
      mPadData = new PadScheme[mMAXCONTROLLERS];
      mPadDataOld = new PadScheme[mMAXCONTROLLERS];
      for ( int i = 0; i < mMAXCONTROLLERS; i++ ) {
         mPadData[i] = new PadScheme();
         mPadDataOld[i] = new PadScheme();
      }

      // The detected names are only logged here. Update reads them again every frame, so pads that
      // connect or disconnect later are picked up there.
      mPadName = Input.GetJoystickNames();
      mActivePadCount = Mathf.Min( mPadName.Length, mMAXCONTROLLERS );
      for ( int i = 0; i < mActivePadCount; i++ ) {
         Debug.Log( "Detected joystick: " + mPadName[i] );
      }
   }

   /// <summary>
   /// The console command and the game-start hook are attached only when their singletons exist.
   /// UnregisterEvents repeats the same checks so removal matches registration.
   /// </summary>
   public override void RegisterEvents() {
      base.RegisterEvents();

      if (DebugConsole.instance) {
         DebugConsole.RegisterCommand("debugPad", ToggleDebugPad);
      }
      if (GameManager.instance) {
         GameManager.instance.onGameStartEvent += OnGameStart;
      }
   }

   public override void UnregisterEvents() {
      base.UnregisterEvents();

      if (DebugConsole.instance) {
         DebugConsole.UnRegisterCommand("debugPad");
      }
      if (GameManager.instance) {
         GameManager.instance.onGameStartEvent -= OnGameStart;
      }
   }

   /// <summary>
   /// Detaches the console command and the game-start handler so the destroyed controller is no
   /// longer reached through them.
   /// </summary>
   void OnDestroy() {
      UnregisterEvents();
   }

   /// <summary>
   /// Handler for the 'debugPad' console command; the returned string is the command's result text.
   /// The P key in Update flips the same flag.
   /// </summary>
   object ToggleDebugPad(string[] args) {
      debugPad = !debugPad;
      return "Pad debug: " + debugPad ;
   }

   /// <summary>
   /// Per-frame pipeline for each active pad: read, start hold timers, apply dead zones, dispatch
   /// actions by game state, clear the focus latch on releases, then finish holds. After the loop,
   /// one skill point may be spent.
   /// </summary>
   protected override void Update() {
      base.Update();

      // The snapshot must be taken before the readers overwrite mPadData. Otherwise isPressed and
      // isReleased would compare a frame with itself and never report an edge.
      for ( int i = 0; i < mMAXCONTROLLERS; i++ ) {
         mPadDataOld[i] = mPadData[i].Copy();
      }

      // Names are fetched again each frame, so pads plugged in or removed mid-game change
      // mActivePadCount immediately.
      mPadName = Input.GetJoystickNames();
      mActivePadCount = Mathf.Min( mPadName.Length, mMAXCONTROLLERS );
      // Only the first mPADS entry is matched ignoring case; the others use a case-sensitive
      // Contains. A 'Gamepad' name picks its reader by platform. A pad that matches no branch is
      // not read, so its slot keeps its previous values, the snapshot equals them, and it reports
      // no edges.
      for ( int i = 0; i < mActivePadCount; i++ ) {
         if ( mPadName[i].ToLower().Contains( mPADS[0].ToLower() ) ) {
            readXBOX360( i );
         } else if ( mPadName[i].Contains( mPADS[1] ) ) {
            readRumblePad( i );
         } else if ( mPadName[i].Contains( mPADS[2] ) ) {
            readSHIELDPAD( i );
         } else if (mPadName[i].Contains(mPADS[3]) && Application.platform == RuntimePlatform.Android) {
            readGoogleTV( i );
         } else if (mPadName[i].Contains(mPADS[3]) && Application.platform == RuntimePlatform.IPhonePlayer) {
            readLogitechiOS( i );
         } else if (mPadName[i].Contains(mPADS[4]) ) {
            readGoogleTV( i );
         }

         // Hold timers start from the unfiltered reading. The digital stick directions they look
         // at were set from raw axes, so the dead zones below would not change them anyway.
         ProcessHoldOnButtons(i);

         // Dead zones change only the float stick values that getAnalog returns to the later steps
         // of this frame.
         filterAnalogs( i );

         // Gameplay dispatch is skipped when no GameStateManager exists. While playing, the shop
         // handler receives the input only when the shop is showing and no options panel, dialog
         // or tutorial dialog is visible. In any other state, BACK or B calls
         // ToggleCurrentMenuElement while the focus latch is free.
         if (PersistentSingleton<GameStateManager>.instance != null) {
            if (GameStateManager.Current.Type == GameStateType.PlayingGame) {
               if (UIGameLayout.instance != null && UIGameLayout.instance.HUDShop.IsVisible &&
                  !UIGameLayout.instance.HUDOptions.IsVisible && !UIDialog.instance.IsVisible &&
                  !UITutorialDialog.instance.IsVisible) {
                  ProcessInputWhenShopIsOpen(i);
               } else {
                  ProcessInputWhenShopIsClosed(i);
               }
            } else {
               if (isPressed(i, ControllerButtons.BACK) || isPressed(i, ControllerButtons.BUTB)) {
                  if (!ControlFocusUsed) {
                     ToggleCurrentMenuElement();
                  }
               }

               // Outside gameplay, X can also close the tutorial dialog.
               CloseTutorialDialog(i);
            }
         }

         // Keyboard shortcut for the flag that the debugPad console command flips. While it is on,
         // each frame logs the pad name and its raw button and axis readings.
         if ( Input.GetKeyDown( KeyCode.P ) ) {
            debugPad = !debugPad;
         }
         if ( debugPad ) {
            Debug.Log( "Debugging: " + mPadName[i] );
            Debug.Log( DebugPadUnknown( i ) );
         }


         // Releasing any listed direction, face button or BACK clears the focus latch so the next
         // press can act. LB, RB, START and the triggers are not in the list and never clear it.
         if ( isReleased( i, PadController.ControllerButtons.LEFT ) ||
              isReleased( i, PadController.ControllerButtons.RIGHT ) ||
              isReleased( i, PadController.ControllerButtons.UP ) ||
              isReleased( i, PadController.ControllerButtons.DOWN ) ||
              isReleased( i, PadController.ControllerButtons.LEFTSTICK_LEFT ) ||
              isReleased( i, PadController.ControllerButtons.LEFTSTICK_RIGHT ) ||
              isReleased( i, PadController.ControllerButtons.LEFTSTICK_UP ) ||
              isReleased( i, PadController.ControllerButtons.LEFTSTICK_DOWN ) ||
              isReleased( i, PadController.ControllerButtons.RIGHTSTICK_LEFT ) ||
              isReleased( i, PadController.ControllerButtons.RIGHTSTICK_RIGHT ) ||
              isReleased( i, PadController.ControllerButtons.RIGHTSTICK_UP ) ||
              isReleased( i, PadController.ControllerButtons.RIGHTSTICK_DOWN ) ||
              isReleased( i, PadController.ControllerButtons.BUTA ) ||
              isReleased( i, PadController.ControllerButtons.BUTB ) ||
              isReleased( i, PadController.ControllerButtons.BUTX ) ||
              isReleased( i, PadController.ControllerButtons.BUTY ) ||
              isReleased( i, PadController.ControllerButtons.BACK )
            ) {
            InputController.ControlFocusUsed = false;
         }

         // Runs after dispatch, so a hold that already reached OnHoldStart gets OnHoldRelease in
         // the frame the button comes up.
         ProcessHoldReleaseButtons(i);
      }


      // Spends a skill point on every frame while points remain, except after the game. current
      // starts at skill 0; each later available skill with a lower level replaces it, so the
      // lowest-level available one wins and ties keep the earlier index. Example: with levels 2,
      // 1, 1, i = 1 gives 1 < 2 and current becomes 1; i = 2 gives 1 < 1, false, so skill 1 is
      // raised.
      if ( PersistentSingleton<GameStateManager>.instance != null && Hero != null && Hero.AviableSkillPoints > 0 && GameStateManager.Current.Type != GameStateType.AfterGame) {
         //Spend skill point
         int current = 0;
         for ( int i = 1; i < Hero.GetSkillCount(); i++ ) {
            Skill defSkill = Skill.GetSkillForHero(i, Hero);
            if (IsSkillAvailable(i, Hero) && defSkill.Level < hero.GetSkill(current).Level) {
               current = i;
            }
         }
         PlayerManager.InputDispatcher.IncreaseSkillLvl(current);
      }
   }

   /// <summary>
   /// Starts a hold timer for every button whose state went from zero or less in the snapshot to
   /// above zero in the fresh read. This includes NONE and the trigger pseudo-buttons. Buttons
   /// pressed in the same frame each get their own coroutine.
   /// </summary>
   void ProcessHoldOnButtons(int id) {
      // Enum.GetValues yields every ControllerButtons value in declaration order.
      ControllerButtons[] buttons = Enum.GetValues(typeof(ControllerButtons)) as ControllerButtons[];
      foreach (ControllerButtons button in buttons) {
         if (mPadDataOld[id].GetButtonState(button) <= 0.0f && mPadData[id].GetButtonState(button) > 0.0f) {
            StartCoroutine(StartButtonHold(button));
         }
      }
   }

   /// <summary>
   /// Fires OnHoldRelease only for buttons that StartButtonHold added to _holdButtons. A tap
   /// released before HoldTime is never in the list and produces no release event.
   /// </summary>
   void ProcessHoldReleaseButtons(int id) {
      ControllerButtons[] buttons = Enum.GetValues(typeof(ControllerButtons)) as ControllerButtons[];
      foreach (ControllerButtons button in buttons) {
         if (mPadDataOld[id].GetButtonState(button) > 0.0f && mPadData[id].GetButtonState(button) <= 0.0f &&
            _holdButtons.Contains(button)) {
            _holdButtons.Remove(button);
            if (OnHoldRelease != null) {
               OnHoldRelease(button);
            }
         }
      }
   }

   /// <summary>
   /// Closes the tutorial dialog on an X press and takes the focus latch, so other latch-guarded
   /// actions ignore this press.
   /// </summary>
   void CloseTutorialDialog(int i) {
      if (isPressed(i, ControllerButtons.BUTX) && !ControlFocusUsed && UITutorialDialog.instance.IsVisible) {
         UITutorialDialog.instance.CloseDontShowByKey();
         ControlFocusUsed = true;
      }
   }

   /// <summary>
   /// The else-if chain lets at most one shop action run per frame, with priority B (close), A
   /// (buy), left, right, LB, RB. None of these checks look at the focus latch.
   /// </summary>
   private void ProcessInputWhenShopIsOpen(int i) {
      if (UITutorialDialog.instance.IsVisible) {
         CloseTutorialDialog(i);
      }

      if (isPressed(i, ControllerButtons.BUTB)) {
         HideInGameShop();
      } else
      if (isPressed(i, ControllerButtons.BUTA)) {
         BuyInGameSelectedItem();
      } else
      if (isPressed(i, ControllerButtons.LEFT)) {
         SelectLeftItem();
      } else
      if (isPressed(i, ControllerButtons.RIGHT)) {
         SelectRightItem();
      } else
      if (isPressed(i, ControllerButtons.LB)) {
         SelectPreviousTab();
      } else
      if (isPressed(i, ControllerButtons.RB)) {
         SelectNextTab();
      }
   }

   /// <summary>
   /// Thin wrappers over the HUD shop. They use UIGameLayout.instance, which Update checked for
   /// null before choosing the shop branch.
   /// </summary>
   private void SelectPreviousTab() {
      UIGameLayout.instance.HUDShop.SelectPreviousTab();
   }

   private void SelectNextTab() {
      UIGameLayout.instance.HUDShop.SelectNextTab();
   }

   private void SelectRightItem() {
      UIGameLayout.instance.HUDShop.SelectItemOnRight();
   }

   private void SelectLeftItem() {
      UIGameLayout.instance.HUDShop.SelectItemOnLeft();
   }

   private void HideInGameShop() {
      UIGameLayout.instance.HUDShop.Hide();
   }

   private void BuyInGameSelectedItem() {
      UIGameLayout.instance.HUDShop.BuySelectedItem();
   }

   /// <summary>
   /// Combat input while the shop is not the active screen. Each check here is independent, so
   /// several actions can run in one frame; the focus latch keeps only one face-button skill per
   /// press.
   /// </summary>
   private void ProcessInputWhenShopIsClosed(int i) {
      // Any d-pad press reopens the shop while the team vendor's shop is open or the local hero is
      // dead, provided no options panel or dialog is showing.
      if (isPressed(i, ControllerButtons.LEFT) ||
         isPressed(i, ControllerButtons.RIGHT) ||
         isPressed(i, ControllerButtons.UP) ||
         isPressed(i, ControllerButtons.DOWN)
        ) {
         if ((IsInGameShopOpen || !PlayerManager.instance.LocalHero.IsAlive) &&
            !UIGameLayout.instance.HUDOptions.IsVisible && !UIDialog.instance.IsVisible) {
            UIGameLayout.instance.HUDShop.Show();
         }
      }

      if (UITutorialDialog.instance.IsVisible) {
         CloseTutorialDialog(i);
      }

      // Shoulder buttons use consumable slots 0 and 1 and ignore the latch, so they work even
      // while a face button holds it.
      if (isPressed(i, ControllerButtons.LB)) {
         UseConsumable(0);
      }
      if (isPressed(i, ControllerButtons.RB)) {
         UseConsumable(1);
      }
      // Y, B and A map to skill slots 0, 1 and 2. Each sets the latch, so if two are pressed in
      // the same frame only the first in this order fires. Later face presses are ignored until a
      // tracked button is released.
      if (isPressed(i, ControllerButtons.BUTY) && !ControlFocusUsed) {
         ActivateSkill(0);
         ControlFocusUsed = true;
      }
      // B casts skill 1 only when no quit, options, shop or tutorial popup is visible, but it
      // calls HideCurrentGameElement whenever the latch is free.
      if (isPressed(i, ControllerButtons.BUTB) && !ControlFocusUsed) {
         if (!PersistentSingleton<GUIManager>.instance.GameLayout.HudQuit.IsVisible &&
            !PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.IsVisible &&
            !PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop.IsVisible &&
            !UITutorialPopup.instance.Dialog.IsVisible) {
            ActivateSkill(1);
            ControlFocusUsed = true;
         }
         HideCurrentGameElement();
      }
      if (isPressed(i, ControllerButtons.BUTA) && !ControlFocusUsed &&
         !PersistentSingleton<GUIManager>.instance.GameLayout.HudQuit.IsVisible &&
         !PersistentSingleton<GUIManager>.instance.GameLayout.HUDOptions.IsVisible &&
         !PersistentSingleton<GUIManager>.instance.GameLayout.HUDShop.IsVisible &&
         !UITutorialPopup.instance.Dialog.IsVisible) {
         ActivateSkill(2);
         ControlFocusUsed = true;
      }
      // BACK toggles the current game element only while the latch is free, and it does not take
      // the latch itself.
      if (isPressed(i, ControllerButtons.BACK) && !ControlFocusUsed) {
         ToggleCurrentGameElement();
      }

      // START toggles the summary regardless of the latch.
      if (isPressed(i, ControllerButtons.START)) {
         PersistentSingleton<GUIManager>.instance.GameLayout.HUDSummary.Toggle();
      }

      // While a skill is being drawn, X calls AutoDraw, and the attack block below runs only when
      // no drawing is in progress.
      if (isPressed(i, ControllerButtons.BUTX) && DrawSkillCatcher.instance.IsDrawingSkill) {
         DrawSkillCatcher.instance.AutoDraw();
      }

      if (Hero != null) {
         if (!DrawSkillCatcher.instance.IsDrawingSkill) {
            // While a single attack's cooldown runs, X input is ignored. A fresh press starts a
            // single attack; holding X starts the delayed constant attack once per hold, and
            // releasing X cancels it.
            if (!isSingleAttack) {
               if (isPressed(i, ControllerButtons.BUTX)) {
                  isConstantAttackStarted = false;
                  // Stopping by name before restarting keeps one single-attack coroutine alive.
                  // Stopping by string works because it was started with the string overload.
                  StopCoroutine("PerformSingleAttack");
                  StartCoroutine("PerformSingleAttack");
               } else if (isDown(i, ControllerButtons.BUTX)) {
                  // Started only once while X is held, so the 0.5 s wait can run to completion.
                  if (!isConstantAttackStarted) {
                     isConstantAttackStarted = true;
                     StartCoroutine("PerformConstantAttack");
                  }
               } else {
                  // Only the frame of release cancels the pending delayed attack. On later idle
                  // frames, only isAttackPressed is cleared.
                  if (isReleased(i, ControllerButtons.BUTX)) {
                     StopCoroutine("PerformConstantAttack");
                     isConstantAttackStarted = false;
                  }
                  isAttackPressed = false;
               }
            }

            //Stop Attack
            if (!isAttackPressed) {
               // Runs on every frame where isAttackPressed is false. StopAttack reselects the old
               // target, so letting go of X keeps the enemy highlighted while dropping the order.
               StopAttack();
            }
         }
      }

      // Triggers use hysteresis: an action fires once when the value rises above 0.5 and re-arms
      // only after it drops below 0.1. Example: RT at 0.6 casts and sets the flag, 0.3 does
      // nothing, 0.05 re-arms, and the next rise above 0.5 casts again.
      if (getAnalog(i, ControllerAnalogs.RT) > 0.5f && !rightTriggerPressed) {
         CastSkill();
         rightTriggerPressed = true;
      } else if (getAnalog(i, ControllerAnalogs.RT) < 0.1f && rightTriggerPressed) {
         rightTriggerPressed = false;
      }

      // LT moves the selection to another target, with the same hysteresis.
      if (getAnalog(i, ControllerAnalogs.LT) > 0.5f && !leftTriggerPressed) {
         HighlightNextTarget(i);
         leftTriggerPressed = true;
      } else if (getAnalog(i, ControllerAnalogs.LT) < 0.1f && leftTriggerPressed) {
         leftTriggerPressed = false;
      }

      // Runs last, so the selection it keeps or clears reflects this frame's attack orders and LT
      // choice.
      UpdateTargeting(i);
   }

   /// <summary>
   /// Latches for the trigger hysteresis. They are shared by all pads, not kept per slot.
   /// </summary>
   bool leftTriggerPressed;
   bool rightTriggerPressed;

   /// <summary>
   /// Used by the delayed constant attack. If nothing is selected it first tries to highlight an
   /// enemy, then orders an attack on the selection without the range check that the single attack
   /// applies.
   /// </summary>
   void Attack() {
      if (SelectionManager.instance.SelectedEntity == null) {
         HighlightFirstTarget();
      }
      if (SelectionManager.instance.SelectedEntity != null) {
         AttackTarget(SelectionManager.instance.SelectedEntity.LocalEntity);
      }
   }

   /// <summary>
   /// Keeps the current attack target's entity before clearing the order, then selects it again.
   /// </summary>
   void StopAttack() {
      Entity attakDummy = null;
      if (Hero.AttackTarget != null) {
         attakDummy = Hero.AttackTarget.LocalEntity;
      }
      AttackTarget(null);
      if (attakDummy != null) {
         SelectionManager.instance.Select(attakDummy);
      }
   }

   /// <summary>
   /// Runs synchronously up to its first yield. It selects a target if none is selected and attacks
   /// only when HasInAttackRange, called with 0.0f, is true for the selection. isSingleAttack then
   /// holds for one AttackInterval; meanwhile the X handling ignores input and does not stop the
   /// attack. If the target was out of range the coroutine still waits, but isSingleAttack was
   /// never set, so nothing is blocked.
   /// </summary>
   IEnumerator PerformSingleAttack() {
      if (SelectionManager.instance.SelectedEntity == null) {
         HighlightFirstTarget();
      }
      if (SelectionManager.instance.SelectedEntity != null && Hero.HasInAttackRange(SelectionManager.instance.SelectedEntity.LocalEntity, 0.0f) ) {
         AttackTarget(SelectionManager.instance.SelectedEntity.LocalEntity);
         isSingleAttack = true;
         isAttackPressed = true;
      }
      yield return new WaitForSeconds(Hero.AttackInterval);
      isSingleAttack = false;
   }

   /// <summary>
   /// Fires after X has been held 0.5 s. It checks isSingleAttack again because a single attack may
   /// have started during the wait. It orders the attack once; isAttackPressed stays true until X
   /// is released, which keeps StopAttack from cancelling it.
   /// </summary>
   IEnumerator PerformConstantAttack() {
      yield return new WaitForSeconds(0.5f);
      if (!isSingleAttack) {
         isAttackPressed = true;
         Attack();
      }
   }

   /// <summary>
   /// Dead zones on the float stick values, each axis separately: left stick magnitudes under 0.2
   /// and right stick magnitudes under 0.01 become 0. Example: leftStickX 0.15 becomes 0 while 0.25
   /// is kept, and rightStickX 0.05 is kept. Trigger values are not filtered.
   /// </summary>
   void filterAnalogs( int id ) {
      float AnalogLow = 0.2f;
      float AnalogLowVert = 0.01f;

      if ( Mathf.Abs( mPadData[id].leftStickX ) < AnalogLow ) {
         mPadData[id].leftStickX = 0.0f;
      }
      if ( Mathf.Abs( mPadData[id].leftStickY ) < AnalogLow ) {
         mPadData[id].leftStickY = 0.0f;
      }
      if ( Mathf.Abs( mPadData[id].rightStickX ) < AnalogLowVert ) {
         mPadData[id].rightStickX = 0.0f;
      }
      if ( Mathf.Abs( mPadData[id].rightStickY ) < AnalogLowVert ) {
         mPadData[id].rightStickY = 0.0f;
      }
   }

   /// <summary>
   /// Layout for names containing mPADS[0]. Unity numbers joysticks from 1, so slot id reads
   /// joystick id + 1 through button names like 'joystick 2 button 0' and axis names like '2_X
   /// axis'. Those axis names must exist in the project's input settings for GetAxis to succeed.
   /// </summary>
   void readXBOX360( int id ) {
      string device = ( id + 1 ).ToString();

      mPadData[id].butX = ( Input.GetButton( "joystick " + device + " button 2" ) ) ? ( true ) : ( false );
      mPadData[id].butY = ( Input.GetButton( "joystick " + device + " button 3" ) ) ? ( true ) : ( false );
      mPadData[id].butA = ( Input.GetButton( "joystick " + device + " button 0" ) ) ? ( true ) : ( false );
      mPadData[id].butB = ( Input.GetButton( "joystick " + device + " button 1" ) ) ? ( true ) : ( false );

      mPadData[id].leftBottom = ( Input.GetButton( "joystick " + device + " button 4" ) ) ? ( true ) : ( false );
      mPadData[id].rightBottom = ( Input.GetButton( "joystick " + device + " button 5" ) ) ? ( true ) : ( false );

      // Raw stick values; filterAnalogs later applies dead zones to these fields only.
      mPadData[id].leftStickX = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickY = Input.GetAxis( device + "_Y axis" );
      mPadData[id].rightStickX = Input.GetAxis( device + "_4th axis" );
      mPadData[id].rightStickY = Input.GetAxis( device + "_5th axis" );

      // Digital stick directions switch on beyond half deflection, and negative Y counts as up.
      float sXL = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickLeft = ( sXL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickRight = ( sXL > 0.5f ) ? ( true ) : ( false );

      float sYL = Input.GetAxis( device + "_Y axis" );
      mPadData[id].leftStickUp = ( sYL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickDown = ( sYL > 0.5f ) ? ( true ) : ( false );

      float sXR = Input.GetAxis( device + "_4th axis" );
      mPadData[id].rightStickLeft = ( sXR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickRight = ( sXR > 0.5f ) ? ( true ) : ( false );

      float sYR = Input.GetAxis( device + "_5th axis" );
      mPadData[id].rightStickUp = ( sYR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickDown = ( sYR > 0.5f ) ? ( true ) : ( false );

      // The d-pad arrives as two axes, and any nonzero value counts as pressed. Here a positive
      // 7th axis means up, the reverse of the readSHIELDPAD, readRumblePad and readGoogleTV d-pad
      // Y.
      float pXL = Input.GetAxis( device + "_6th axis" );
      mPadData[id].left = ( pXL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].right = ( pXL > 0.0f ) ? ( true ) : ( false );

      float pYL = Input.GetAxis( device + "_7th axis" );
      mPadData[id].up = ( pYL > 0.0f ) ? ( true ) : ( false );
      mPadData[id].down = ( pYL < 0.0f ) ? ( true ) : ( false );

      // Trigger values from the 9th and 10th axes feed LT, RT and the LTRIGGER and RTRIGGER
      // pseudo-buttons.
      mPadData[id].leftTop = Input.GetAxis( device + "_9th axis" );
      mPadData[id].rightTop = Input.GetAxis( device + "_10th axis" );

      mPadData[id].back = ( Input.GetButton( "joystick " + device + " button 6" ) ) ? ( true ) : ( false );
      mPadData[id].start = ( Input.GetButton( "joystick " + device + " button 7" ) ) ? ( true ) : ( false );
   }

   /// <summary>
   /// Layout for names containing mPADS[2]. Face, shoulder, BACK and START buttons match the 360
   /// reader, but the right stick is on the 3rd and 4th axes, the d-pad on the 5th and 6th with a
   /// negative 6th meaning up, and the triggers on the 7th and 8th.
   /// </summary>
   void readSHIELDPAD( int id ) {
      string device = ( id + 1 ).ToString();

      mPadData[id].butX = ( Input.GetButton( "joystick " + device + " button 2" ) ) ? ( true ) : ( false );
      mPadData[id].butY = ( Input.GetButton( "joystick " + device + " button 3" ) ) ? ( true ) : ( false );
      mPadData[id].butA = ( Input.GetButton( "joystick " + device + " button 0" ) ) ? ( true ) : ( false );
      mPadData[id].butB = ( Input.GetButton( "joystick " + device + " button 1" ) ) ? ( true ) : ( false );

      mPadData[id].leftBottom = ( Input.GetButton( "joystick " + device + " button 4" ) ) ? ( true ) : ( false );
      mPadData[id].rightBottom = ( Input.GetButton( "joystick " + device + " button 5" ) ) ? ( true ) : ( false );

      mPadData[id].leftStickX = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickY = Input.GetAxis( device + "_Y axis" );
      mPadData[id].rightStickX = Input.GetAxis( device + "_3rd axis" );
      mPadData[id].rightStickY = Input.GetAxis( device + "_4th axis" );

      float sXL = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickLeft = ( sXL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickRight = ( sXL > 0.5f ) ? ( true ) : ( false );

      float sYL = Input.GetAxis( device + "_Y axis" );
      mPadData[id].leftStickUp = ( sYL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickDown = ( sYL > 0.5f ) ? ( true ) : ( false );

      float sXR = Input.GetAxis( device + "_3rd axis" );
      mPadData[id].rightStickLeft = ( sXR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickRight = ( sXR > 0.5f ) ? ( true ) : ( false );

      float sYR = Input.GetAxis( device + "_4th axis" );
      mPadData[id].rightStickUp = ( sYR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickDown = ( sYR > 0.5f ) ? ( true ) : ( false );

      float pXL = Input.GetAxis( device + "_5th axis" );
      mPadData[id].left = ( pXL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].right = ( pXL > 0.0f ) ? ( true ) : ( false );

      float pYL = Input.GetAxis( device + "_6th axis" );
      mPadData[id].up = ( pYL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].down = ( pYL > 0.0f ) ? ( true ) : ( false );

      mPadData[id].leftTop = Input.GetAxis( device + "_7th axis" );
      mPadData[id].rightTop = Input.GetAxis( device + "_8th axis" );

      mPadData[id].back = ( Input.GetButton( "joystick " + device + " button 6" ) ) ? ( true ) : ( false );
      mPadData[id].start = ( Input.GetButton( "joystick " + device + " button 7" ) ) ? ( true ) : ( false );
   }

   /// <summary>
   /// Layout for mPADS[1]. Face buttons are 0 for X, 1 for A, 2 for B and 3 for Y. Shoulders are
   /// buttons 6 and 7, and the triggers come from the 13th (left) and 12th (right) axes.
   /// </summary>
   void readRumblePad( int id ) {
      string device = ( id + 1 ).ToString();

      mPadData[id].butX = ( Input.GetButton( "joystick " + device + " button 0" ) ) ? ( true ) : ( false );
      mPadData[id].butY = ( Input.GetButton( "joystick " + device + " button 3" ) ) ? ( true ) : ( false );
      mPadData[id].butA = ( Input.GetButton( "joystick " + device + " button 1" ) ) ? ( true ) : ( false );
      mPadData[id].butB = ( Input.GetButton( "joystick " + device + " button 2" ) ) ? ( true ) : ( false );

      mPadData[id].leftBottom = ( Input.GetButton( "joystick " + device + " button 6" ) ) ? ( true ) : ( false );
      mPadData[id].rightBottom = ( Input.GetButton( "joystick " + device + " button 7" ) ) ? ( true ) : ( false );

      mPadData[id].leftStickX = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickY = Input.GetAxis( device + "_Y axis" );
      mPadData[id].rightStickX = Input.GetAxis( device + "_3rd axis" );
      mPadData[id].rightStickY = Input.GetAxis( device + "_4th axis" );

      float sXL = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickLeft = ( sXL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickRight = ( sXL > 0.5f ) ? ( true ) : ( false );

      float sYL = Input.GetAxis( device + "_Y axis" );
      mPadData[id].leftStickUp = ( sYL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickDown = ( sYL > 0.5f ) ? ( true ) : ( false );

      float sXR = Input.GetAxis( device + "_3rd axis" );
      mPadData[id].rightStickLeft = ( sXR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickRight = ( sXR > 0.5f ) ? ( true ) : ( false );

      float sYR = Input.GetAxis( device + "_4th axis" );
      mPadData[id].rightStickUp = ( sYR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickDown = ( sYR > 0.5f ) ? ( true ) : ( false );

      float pXL = Input.GetAxis( device + "_5th axis" );
      mPadData[id].left = ( pXL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].right = ( pXL > 0.0f ) ? ( true ) : ( false );

      float pYL = Input.GetAxis( device + "_6th axis" );
      mPadData[id].up = ( pYL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].down = ( pYL > 0.0f ) ? ( true ) : ( false );

      mPadData[id].leftTop = Input.GetAxis( device + "_13th axis" );
      mPadData[id].rightTop = Input.GetAxis( device + "_12th axis" );

      mPadData[id].back = ( Input.GetButton( "joystick " + device + " button 6" ) ) ? ( true ) : ( false );
      mPadData[id].start = ( Input.GetButton( "joystick " + device + " button 7" ) ) ? ( true ) : ( false );
   }

   /// <summary>
   /// Used for 'Gamepad' names on Android and for mPADS[4]. It reads 360-style button numbers with
   /// the RumblePad's axis layout, including triggers on the 13th and 12th axes.
   /// </summary>
   void readGoogleTV( int id ) {
      string device = ( id + 1 ).ToString();

      mPadData[id].butX = ( Input.GetButton( "joystick " + device + " button 2" ) ) ? ( true ) : ( false );
      mPadData[id].butY = ( Input.GetButton( "joystick " + device + " button 3" ) ) ? ( true ) : ( false );
      mPadData[id].butA = ( Input.GetButton( "joystick " + device + " button 0" ) ) ? ( true ) : ( false );
      mPadData[id].butB = ( Input.GetButton( "joystick " + device + " button 1" ) ) ? ( true ) : ( false );

      mPadData[id].leftBottom = ( Input.GetButton( "joystick " + device + " button 4" ) ) ? ( true ) : ( false );
      mPadData[id].rightBottom = ( Input.GetButton( "joystick " + device + " button 5" ) ) ? ( true ) : ( false );

      mPadData[id].leftStickX = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickY = Input.GetAxis( device + "_Y axis" );
      mPadData[id].rightStickX = Input.GetAxis( device + "_3rd axis" );
      mPadData[id].rightStickY = Input.GetAxis( device + "_4th axis" );

      float sXL = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickLeft = ( sXL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickRight = ( sXL > 0.5f ) ? ( true ) : ( false );

      float sYL = Input.GetAxis( device + "_Y axis" );
      mPadData[id].leftStickUp = ( sYL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickDown = ( sYL > 0.5f ) ? ( true ) : ( false );

      float sXR = Input.GetAxis( device + "_3rd axis" );
      mPadData[id].rightStickLeft = ( sXR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickRight = ( sXR > 0.5f ) ? ( true ) : ( false );

      float sYR = Input.GetAxis( device + "_4th axis" );
      mPadData[id].rightStickUp = ( sYR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickDown = ( sYR > 0.5f ) ? ( true ) : ( false );

      float pXL = Input.GetAxis( device + "_5th axis" );
      mPadData[id].left = ( pXL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].right = ( pXL > 0.0f ) ? ( true ) : ( false );

      float pYL = Input.GetAxis( device + "_6th axis" );
      mPadData[id].up = ( pYL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].down = ( pYL > 0.0f ) ? ( true ) : ( false );

      mPadData[id].leftTop = Input.GetAxis( device + "_13th axis" );
      mPadData[id].rightTop = Input.GetAxis( device + "_12th axis" );

      mPadData[id].back = ( Input.GetButton( "joystick " + device + " button 6" ) ) ? ( true ) : ( false );
      mPadData[id].start = ( Input.GetButton( "joystick " + device + " button 7" ) ) ? ( true ) : ( false );
   }

   /// <summary>
   /// Used for 'Gamepad' names on iPhone player builds. Only the face, shoulder, d-pad and BACK
   /// fields are written, with the d-pad taken from the X and Y axes. Stick, trigger and START
   /// fields keep whatever the scheme already held, and getAnalog returns those values for this
   /// pad.
   /// </summary>
   void readLogitechiOS( int id ) {
      string device = ( id + 1 ).ToString();

      mPadData[id].butX = ( Input.GetButton( "joystick " + device + " button 15" ) ) ? ( true ) : ( false );
      mPadData[id].butY = ( Input.GetButton( "joystick " + device + " button 12" ) ) ? ( true ) : ( false );
      mPadData[id].butA = ( Input.GetButton( "joystick " + device + " button 14" ) ) ? ( true ) : ( false );
      mPadData[id].butB = ( Input.GetButton( "joystick " + device + " button 13" ) ) ? ( true ) : ( false );

      mPadData[id].leftBottom = ( Input.GetButton( "joystick " + device + " button 8" ) ) ? ( true ) : ( false );
      mPadData[id].rightBottom = ( Input.GetButton( "joystick " + device + " button 9" ) ) ? ( true ) : ( false );

      float pXL = Input.GetAxis(device + "_X axis");
      mPadData[id].left = (pXL < 0.0f) ? (true) : (false);
      mPadData[id].right = (pXL > 0.0f) ? (true) : (false);

      float pYL = Input.GetAxis(device + "_Y axis");
      mPadData[id].up = (pYL < 0.0f) ? (true) : (false);
      mPadData[id].down = (pYL > 0.0f) ? (true) : (false);

      mPadData[id].back = (Input.GetButton("joystick " + device + " button 0")) ? (true) : (false);
   }

   /// <summary>
   /// Layout with face buttons 7, 6, 9 and 8, shoulders 5 and 4, a positive 6th axis as up, BACK on
   /// 11 and START on 0. It writes the digital stick directions but not the float stick or trigger
   /// values.
   /// </summary>
   void readShieldTabletPad( int id ) {
      string device = ( id + 1 ).ToString();

      mPadData[id].butX = ( Input.GetButton( "joystick " + device + " button 7" ) ) ? ( true ) : ( false );
      mPadData[id].butY = ( Input.GetButton( "joystick " + device + " button 6" ) ) ? ( true ) : ( false );
      mPadData[id].butA = ( Input.GetButton( "joystick " + device + " button 9" ) ) ? ( true ) : ( false );
      mPadData[id].butB = ( Input.GetButton( "joystick " + device + " button 8" ) ) ? ( true ) : ( false );

      mPadData[id].leftBottom = ( Input.GetButton( "joystick " + device + " button 5" ) ) ? ( true ) : ( false );
      mPadData[id].rightBottom = ( Input.GetButton( "joystick " + device + " button 4" ) ) ? ( true ) : ( false );

      float sXL = Input.GetAxis( device + "_X axis" );
      mPadData[id].leftStickLeft = ( sXL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickRight = ( sXL > 0.5f ) ? ( true ) : ( false );

      float sYL = Input.GetAxis( device + "_Y axis" );
      mPadData[id].leftStickUp = ( sYL < -0.5f ) ? ( true ) : ( false );
      mPadData[id].leftStickDown = ( sYL > 0.5f ) ? ( true ) : ( false );

      float sXR = Input.GetAxis( device + "_3rd axis" );
      mPadData[id].rightStickLeft = ( sXR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickRight = ( sXR > 0.5f ) ? ( true ) : ( false );

      float sYR = Input.GetAxis( device + "_4th axis" );
      mPadData[id].rightStickUp = ( sYR < -0.5f ) ? ( true ) : ( false );
      mPadData[id].rightStickDown = ( sYR > 0.5f ) ? ( true ) : ( false );

      float pXL = Input.GetAxis( device + "_5th axis" );
      mPadData[id].left = ( pXL < 0.0f ) ? ( true ) : ( false );
      mPadData[id].right = ( pXL > 0.0f ) ? ( true ) : ( false );

      float pYL = Input.GetAxis( device + "_6th axis" );
      mPadData[id].up = ( pYL > 0.0f ) ? ( true ) : ( false );
      mPadData[id].down = ( pYL < 0.0f ) ? ( true ) : ( false );

      mPadData[id].back = ( Input.GetButton( "joystick " + device + " button 11" ) ) ? ( true ) : ( false );
      mPadData[id].start = ( Input.GetButton( "joystick " + device + " button 0" ) ) ? ( true ) : ( false );
   }

   /// <summary>
   /// Formats the mapped state of a slot: one line of 0/1 digital flags and one line of analog
   /// values, read through the same queries the game uses.
   /// </summary>
   string DebugPadData( int id ) {
      string data = " ";

      data += "X:" + ( isDown( id, ControllerButtons.BUTX ) ? "1" : "0" );
      data += " Y:" + ( isDown( id, ControllerButtons.BUTY ) ? "1" : "0" );
      data += " A:" + ( isDown( id, ControllerButtons.BUTA ) ? "1" : "0" );
      data += " B:" + ( isDown( id, ControllerButtons.BUTB ) ? "1" : "0" );

      data += " L: " + ( isDown( id, ControllerButtons.LEFT ) ? "1" : "0" );
      data += " R:" + ( isDown( id, ControllerButtons.RIGHT ) ? "1" : "0" );
      data += " U:" + ( isDown( id, ControllerButtons.UP ) ? "1" : "0" );
      data += " D:" + ( isDown( id, ControllerButtons.DOWN ) ? "1" : "0" );

      data += " LT:" + ( isDown( id, ControllerButtons.LB ) ? "1" : "0" );
      data += " RT:" + ( isDown( id, ControllerButtons.RB ) ? "1" : "0" );

      data += " BACK:" + ( isDown( id, ControllerButtons.BACK ) ? "1" : "0" );
      data += " START:" + ( isDown( id, ControllerButtons.START ) ? "1" : "0" );
      data += "\n";

      data += "LX:" + ( getAnalog( id, ControllerAnalogs.LEFTX ).ToString() );
      data += " LY:" + ( getAnalog( id, ControllerAnalogs.LEFTY ).ToString() );
      data += " RX:" + ( getAnalog( id, ControllerAnalogs.RIGHTX ).ToString() );
      data += " RY:" + ( getAnalog( id, ControllerAnalogs.RIGHTY ).ToString() );
      data += " LT:" + ( getAnalog( id, ControllerAnalogs.LT ).ToString() );
      data += " RT:" + ( getAnalog( id, ControllerAnalogs.RT ).ToString() );
      data += "\n\n";

      return data;
   }

   /// <summary>
   /// Dumps raw buttons 0 to 19 and axes X through 13th of the slot's joystick without any layout
   /// mapping, which are the numbers the reader methods index by. Update logs it every frame while
   /// pad debugging is on.
   /// </summary>
   string DebugPadUnknown( int id ) {
      string device = ( id + 1 ).ToString();
      string data = " ";

      data += " but0:" + ( Input.GetButton( "joystick " + device + " button 0" ) ? "1" : "0" );
      data += " but1:" + ( Input.GetButton( "joystick " + device + " button 1" ) ? "1" : "0" );
      data += " but2:" + ( Input.GetButton( "joystick " + device + " button 2" ) ? "1" : "0" );
      data += " but3:" + ( Input.GetButton( "joystick " + device + " button 3" ) ? "1" : "0" );
      data += " but4:" + ( Input.GetButton( "joystick " + device + " button 4" ) ? "1" : "0" );
      data += " but5:" + ( Input.GetButton( "joystick " + device + " button 5" ) ? "1" : "0" );
      data += " but6:" + ( Input.GetButton( "joystick " + device + " button 6" ) ? "1" : "0" );
      data += " but7:" + ( Input.GetButton( "joystick " + device + " button 7" ) ? "1" : "0" );
      data += " but8:" + ( Input.GetButton( "joystick " + device + " button 8" ) ? "1" : "0" );
      data += " but9:" + ( Input.GetButton( "joystick " + device + " button 9" ) ? "1" : "0" );
      data += " but10:" + ( Input.GetButton( "joystick " + device + " button 10" ) ? "1" : "0" );
      data += " but11:" + ( Input.GetButton( "joystick " + device + " button 11" ) ? "1" : "0" );
      data += " but12:" + ( Input.GetButton( "joystick " + device + " button 12" ) ? "1" : "0" );
      data += " but13:" + ( Input.GetButton( "joystick " + device + " button 13" ) ? "1" : "0" );
      data += " but14:" + ( Input.GetButton( "joystick " + device + " button 14" ) ? "1" : "0" );
      data += " but15:" + ( Input.GetButton( "joystick " + device + " button 15" ) ? "1" : "0" );
      data += " but16:" + ( Input.GetButton( "joystick " + device + " button 16" ) ? "1" : "0" );
      data += " but17:" + ( Input.GetButton( "joystick " + device + " button 17" ) ? "1" : "0" );
      data += " but18:" + ( Input.GetButton( "joystick " + device + " button 18" ) ? "1" : "0" );
      data += " but19:" + ( Input.GetButton( "joystick " + device + " button 19" ) ? "1" : "0" );
      data += "\n";

      data += " X axis:" + ( Input.GetAxis( device + "_X axis" ) );
      data += " Y axis:" + ( Input.GetAxis( device + "_Y axis" ) );
      data += " 3rd axis:" + ( Input.GetAxis( device + "_3rd axis" ) );
      data += " 4th axis:" + ( Input.GetAxis( device + "_4th axis" ) );
      data += " 5th axis:" + ( Input.GetAxis( device + "_5th axis" ) );
      data += " 6th axis:" + ( Input.GetAxis( device + "_6th axis" ) );
      data += " 7th axis:" + ( Input.GetAxis( device + "_7th axis" ) );
      data += " 8th axis:" + ( Input.GetAxis( device + "_8th axis" ) );
      data += " 9th axis:" + ( Input.GetAxis( device + "_9th axis" ) );
      data += " 10th axis:" + ( Input.GetAxis( device + "_10th axis" ) );
      data += " 11th axis:" + ( Input.GetAxis( device + "_11th axis" ) );
      data += " 12th axis:" + ( Input.GetAxis( device + "_12th axis" ) );
      data += " 13th axis:" + ( Input.GetAxis( device + "_13th axis" ) );
      data += "\n\n";

      return data;
   }

   /// <summary>
   /// Current-frame state of one logical button on slot id. id must be below mMAXCONTROLLERS, and
   /// the arrays exist only after Start. NONE reaches the final return and reads false.
   /// </summary>
   public bool isDown( int id, ControllerButtons b ) {
      switch ( b ) {
         case ControllerButtons.BUTX: {
               return mPadData[id].butX;
            }
         case ControllerButtons.BUTY: {
               return mPadData[id].butY;
            }
         case ControllerButtons.BUTA: {
               return mPadData[id].butA;
            }
         case ControllerButtons.BUTB: {
               return mPadData[id].butB;
            }
         case ControllerButtons.UP: {
               return mPadData[id].up;
            }
         case ControllerButtons.DOWN: {
               return mPadData[id].down;
            }
         case ControllerButtons.LEFT: {
               return mPadData[id].left;
            }
         case ControllerButtons.RIGHT: {
               return mPadData[id].right;
            }
         case ControllerButtons.LEFTSTICK_UP: {
               return mPadData[id].leftStickUp;
            }
         case ControllerButtons.LEFTSTICK_DOWN: {
               return mPadData[id].leftStickDown;
            }
         case ControllerButtons.LEFTSTICK_LEFT: {
               return mPadData[id].leftStickLeft;
            }
         case ControllerButtons.LEFTSTICK_RIGHT: {
               return mPadData[id].leftStickRight;
            }
         case ControllerButtons.RIGHTSTICK_UP: {
               return mPadData[id].rightStickUp;
            }
         case ControllerButtons.RIGHTSTICK_DOWN: {
               return mPadData[id].rightStickDown;
            }
         case ControllerButtons.RIGHTSTICK_LEFT: {
               return mPadData[id].rightStickLeft;
            }
         case ControllerButtons.RIGHTSTICK_RIGHT: {
               return mPadData[id].rightStickRight;
            }
         case ControllerButtons.LB: {
               return mPadData[id].leftBottom;
            }
         case ControllerButtons.RB: {
               return mPadData[id].rightBottom;
            }
         case ControllerButtons.BACK: {
               return mPadData[id].back;
            }
         case ControllerButtons.START: {
               return mPadData[id].start;
            }
         // Triggers count as down above half travel, so callers can treat them like digital
         // buttons.
         case ControllerButtons.LTRIGGER:
            return isAnalogDown(id, ControllerAnalogs.LT);
         case ControllerButtons.RTRIGGER:
            return isAnalogDown(id, ControllerAnalogs.RT);
      }

      return false;
   }

   /// <summary>
   /// True only when the button was up in the snapshot and down in the fresh read. The snapshot is
   /// taken at the start of Update, so a press is seen for exactly one Update.
   /// </summary>
   public bool isPressed( int id, ControllerButtons b ) {
      switch ( b ) {
         case ControllerButtons.BUTX: {
               return ( mPadData[id].butX && ( !mPadDataOld[id].butX ) );
            }
         case ControllerButtons.BUTY: {
               return ( mPadData[id].butY && ( !mPadDataOld[id].butY ) );
            }
         case ControllerButtons.BUTA: {
               return ( mPadData[id].butA && ( !mPadDataOld[id].butA ) );
            }
         case ControllerButtons.BUTB: {
               return ( mPadData[id].butB && ( !mPadDataOld[id].butB ) );
            }
         case ControllerButtons.UP: {
               return ( mPadData[id].up && ( !mPadDataOld[id].up ) );
            }
         case ControllerButtons.DOWN: {
               return ( mPadData[id].down && ( !mPadDataOld[id].down ) );
            }
         case ControllerButtons.LEFT: {
               return ( mPadData[id].left && ( !mPadDataOld[id].left ) );
            }
         case ControllerButtons.RIGHT: {
               return ( mPadData[id].right && ( !mPadDataOld[id].right ) );
            }
         case ControllerButtons.LEFTSTICK_UP: {
               return ( mPadData[id].leftStickUp && ( !mPadDataOld[id].leftStickUp ) );
            }
         case ControllerButtons.LEFTSTICK_DOWN: {
               return ( mPadData[id].leftStickDown && ( !mPadDataOld[id].leftStickDown ) );
            }
         case ControllerButtons.LEFTSTICK_LEFT: {
               return ( mPadData[id].leftStickLeft && ( !mPadDataOld[id].leftStickLeft ) );
            }
         case ControllerButtons.LEFTSTICK_RIGHT: {
               return ( mPadData[id].leftStickRight && ( !mPadDataOld[id].leftStickRight ) );
            }
         case ControllerButtons.RIGHTSTICK_UP: {
               return ( mPadData[id].rightStickUp && ( !mPadDataOld[id].rightStickUp ) );
            }
         case ControllerButtons.RIGHTSTICK_DOWN: {
               return ( mPadData[id].rightStickDown && ( !mPadDataOld[id].rightStickDown ) );
            }
         case ControllerButtons.RIGHTSTICK_LEFT: {
               return ( mPadData[id].rightStickLeft && ( !mPadDataOld[id].rightStickLeft ) );
            }
         case ControllerButtons.RIGHTSTICK_RIGHT: {
               return ( mPadData[id].rightStickRight && ( !mPadDataOld[id].rightStickRight ) );
            }
         case ControllerButtons.LB: {
               return ( mPadData[id].leftBottom && ( !mPadDataOld[id].leftBottom ) );
            }
         case ControllerButtons.RB: {
               return ( mPadData[id].rightBottom && ( !mPadDataOld[id].rightBottom ) );
            }
         case ControllerButtons.BACK: {
               return ( mPadData[id].back && ( !mPadDataOld[id].back ) );
            }
         case ControllerButtons.START: {
               return ( mPadData[id].start && ( !mPadDataOld[id].start ) );
            }
         case ControllerButtons.LTRIGGER:
            return (isAnalogDown(id, ControllerAnalogs.LT) && !isAnalogOldDown(id, ControllerAnalogs.LT));
         case ControllerButtons.RTRIGGER:
            return (isAnalogDown(id, ControllerAnalogs.RT) && !isAnalogOldDown(id, ControllerAnalogs.RT));
      }

      return false;
   }

   /// <summary>
   /// Mirror of isPressed: true only on the frame the button goes from down to up.
   /// </summary>
   public bool isReleased( int id, ControllerButtons b ) {
      switch ( b ) {
         case ControllerButtons.BUTX: {
               return ( !mPadData[id].butX && ( mPadDataOld[id].butX ) );
            }
         case ControllerButtons.BUTY: {
               return ( !mPadData[id].butY && ( mPadDataOld[id].butY ) );
            }
         case ControllerButtons.BUTA: {
               return ( !mPadData[id].butA && ( mPadDataOld[id].butA ) );
            }
         case ControllerButtons.BUTB: {
               return ( !mPadData[id].butB && ( mPadDataOld[id].butB ) );
            }
         case ControllerButtons.UP: {
               return ( !mPadData[id].up && ( mPadDataOld[id].up ) );
            }
         case ControllerButtons.DOWN: {
               return ( !mPadData[id].down && ( mPadDataOld[id].down ) );
            }
         case ControllerButtons.LEFT: {
               return ( !mPadData[id].left && ( mPadDataOld[id].left ) );
            }
         case ControllerButtons.RIGHT: {
               return ( !mPadData[id].right && ( mPadDataOld[id].right ) );
            }
         case ControllerButtons.LEFTSTICK_UP: {
               return ( !mPadData[id].leftStickUp && ( mPadDataOld[id].leftStickUp ) );
            }
         case ControllerButtons.LEFTSTICK_DOWN: {
               return ( !mPadData[id].leftStickDown && ( mPadDataOld[id].leftStickDown ) );
            }
         case ControllerButtons.LEFTSTICK_LEFT: {
               return ( !mPadData[id].leftStickLeft && ( mPadDataOld[id].leftStickLeft ) );
            }
         case ControllerButtons.LEFTSTICK_RIGHT: {
               return ( !mPadData[id].leftStickRight && ( mPadDataOld[id].leftStickRight ) );
            }
         case ControllerButtons.RIGHTSTICK_UP: {
               return ( !mPadData[id].rightStickUp && ( mPadDataOld[id].rightStickUp ) );
            }
         case ControllerButtons.RIGHTSTICK_DOWN: {
               return ( !mPadData[id].rightStickDown && ( mPadDataOld[id].rightStickDown ) );
            }
         case ControllerButtons.RIGHTSTICK_LEFT: {
               return ( !mPadData[id].rightStickLeft && ( mPadDataOld[id].rightStickLeft ) );
            }
         case ControllerButtons.RIGHTSTICK_RIGHT: {
               return ( !mPadData[id].rightStickRight && ( mPadDataOld[id].rightStickRight ) );
            }
         case ControllerButtons.LB: {
               return ( !mPadData[id].leftBottom && ( mPadDataOld[id].leftBottom ) );
            }
         case ControllerButtons.RB: {
               return ( !mPadData[id].rightBottom && ( mPadDataOld[id].rightBottom ) );
            }
         case ControllerButtons.BACK: {
               return ( !mPadData[id].back && ( mPadDataOld[id].back ) );
            }
         case ControllerButtons.START: {
               return ( !mPadData[id].start && ( mPadDataOld[id].start ) );
            }
         case ControllerButtons.LTRIGGER:
            return (!isAnalogDown(id, ControllerAnalogs.LT) && isAnalogOldDown(id, ControllerAnalogs.LT));
         case ControllerButtons.RTRIGGER:
            return (!isAnalogDown(id, ControllerAnalogs.RT) && isAnalogOldDown(id, ControllerAnalogs.RT));
      }

      return false;
   }

   /// <summary>
   /// Float values for slot id: sticks after dead zones, and LT and RT as read. Unknown channels
   /// return 0.
   /// </summary>
   public float getAnalog( int id, ControllerAnalogs c ) {
      switch ( c ) {
         case ControllerAnalogs.LEFTX: {
               return mPadData[id].leftStickX;
            }
         case ControllerAnalogs.LEFTY: {
               return mPadData[id].leftStickY;
            }
         case ControllerAnalogs.RIGHTX: {
               return mPadData[id].rightStickX;
            }
         case ControllerAnalogs.RIGHTY: {
               return mPadData[id].rightStickY;
            }

         case ControllerAnalogs.LT:
            return mPadData[id].leftTop;
         case ControllerAnalogs.RT:
            return mPadData[id].rightTop;
      }
      return 0.0f;
   }

   /// <summary>
   /// The same channels read from the previous-frame snapshot, used for trigger edge detection.
   /// </summary>
   public float getAnalogOld( int id, ControllerAnalogs c ) {
      switch ( c ) {
         case ControllerAnalogs.LEFTX: {
               return mPadDataOld[id].leftStickX;
            }
         case ControllerAnalogs.LEFTY: {
               return mPadDataOld[id].leftStickY;
            }
         case ControllerAnalogs.RIGHTX: {
               return mPadDataOld[id].rightStickX;
            }
         case ControllerAnalogs.RIGHTY: {
               return mPadDataOld[id].rightStickY;
            }

         case ControllerAnalogs.LT:
            return mPadDataOld[id].leftTop;
         case ControllerAnalogs.RT:
            return mPadDataOld[id].rightTop;
      }

      return 0.0f;
   }

   /// <summary>
   /// Strictly above 0.5, so a trigger resting exactly at 0.5 is not down.
   /// </summary>
   public bool isAnalogDown( int id, ControllerAnalogs c ) {
      return ( getAnalog( id, c ) > 0.5f );
   }

   public bool isAnalogOldDown( int id, ControllerAnalogs c ) {
      return ( getAnalogOld( id, c ) > 0.5f );
   }

   //--Non pad specific--//
   public bool isDown( ControllerButtons b ) {
      // True when the button is down on any active slot; with no active pads the loop is skipped
      // and the result is false.
      for ( int i = 0; i < mActivePadCount; i++ ) {
         if ( isDown( i, b ) ) {
            return true;
         }
      }
      return false;
   }

   /// <summary>
   /// Buttons whose hold has completed but not yet been released. StartButtonHold adds to it and
   /// ProcessHoldReleaseButtons removes from it.
   /// </summary>
   System.Collections.Generic.List<ControllerButtons> _holdButtons;

   /// <summary>
   /// Waits HoldTime, checking at each end of frame. If the button is up on every active pad at a
   /// check, the hold is dropped without an event. Removing b first keeps a new press from leaving
   /// a duplicate entry. Example: pressed at t = 10.0 and still down at every check until t reaches
   /// 10.5, so b is added and OnHoldStart fires.
   /// </summary>
   IEnumerator StartButtonHold(ControllerButtons b) {
      _holdButtons.Remove(b);
      float startTime = Time.time;
      while (Time.time < startTime + HoldTime) {
         yield return new WaitForEndOfFrame();
         if (!isDown(b)) {
            yield break;
         }
      }
      _holdButtons.Add(b);
      if (OnHoldStart != null) {
         OnHoldStart(b);
      }
   }

   /// <summary>
   /// Seconds a button must stay down before OnHoldStart fires.
   /// </summary>
   public static readonly float HoldTime = 0.5f;

   /// <summary>
   /// Listeners receive the logical button; OnHoldRelease follows only a delivered OnHoldStart.
   /// </summary>
   public System.Action<ControllerButtons> OnHoldStart;
   public System.Action<ControllerButtons> OnHoldRelease;

   public bool isPressed( ControllerButtons b ) {
      // Any-slot isPressed: true if any active pad produced the press edge this frame.
      for ( int i = 0; i < mActivePadCount; i++ ) {
         if ( isPressed( i, b ) ) {
            return true;
         }
      }
      return false;
   }

   public bool isReleased( ControllerButtons b ) {
      // Any-slot isReleased: true if any active pad produced the release edge this frame.
      for ( int i = 0; i < mActivePadCount; i++ ) {
         if ( isReleased( i, b ) ) {
            return true;
         }
      }
      return false;
   }

   public float getAnalog( ControllerAnalogs c ) { //This allows to support run pads connected on opposite sides otherwise only one controller is used
      // Sums the channel over all active pads and clamps it to the range -1 to 1. Example: 0.8 and
      // 0.6 give 1.4, clamped to 1; 0.8 and -0.8 cancel to 0.
      float result = 0.0f;
      for ( int i = 0; i < mActivePadCount; i++ ) {
         result += getAnalog( i, c );
      }
      if ( result < -1.0f ) {
         result = -1.0f;
      }
      if ( result > 1.0f ) {
         result = 1.0f;
      }
      return result;
   }

   /// <summary>
   /// Puts two any-pad channels, each summed and clamped separately, into one vector, such as LEFTX
   /// with LEFTY.
   /// </summary>
   public Vector2 getAnalogVec2( ControllerAnalogs c1, ControllerAnalogs c2 ) {
      return new Vector2( getAnalog( c1 ), getAnalog( c2 ) );
   }

   /// <summary>
   /// Keeps the selection consistent each frame. It picks a target with the right stick when
   /// nothing is selected, makes the selection follow the hero's attack target, and drops the
   /// selection once it is farther than twice the visibility range.
   /// </summary>
   private void UpdateTargeting(int i) {
      if (Hero == null) {
         return;
      }

      if (SelectionManager.instance.SelectedEntity == null) {
         Entity target = null;
         // Stick Y is negated because the readers treat negative Y as up, so pushing up gives
         // positive y. The right stick must pass half deflection on either axis before a search
         // runs.
         Vector2 rightStick = new Vector2(getAnalog(ControllerAnalogs.RIGHTX), -getAnalog(ControllerAnalogs.RIGHTY));
         if (Mathf.Abs(rightStick.x) > 0.5f || Mathf.Abs(rightStick.y) > 0.5f) {
            target = FindPadTargetInDirection(Hero, rightStick);
         }

         if (target != null) {
            SelectionManager.instance.Select(target);
         }
      }

      // An active attack order overrides any other selection.
      if (Hero.AttackTarget != null && Hero.AttackTarget != SelectionManager.instance.SelectedEntity) {
         SelectionManager.instance.Select(Hero.AttackTarget);
      }

      // The limit is twice the hero's visibility range, the same radius the target searches use.
      if (!Hero.HasInRange(SelectionManager.instance.SelectedEntity, hero.VisibilityRange * 2)) {
         SelectionManager.instance.Select(null);
      }
   }

   /// <summary>
   /// Normalizes the direction and queries a triangle reaching twice the visibility range along it.
   /// It skips untargetable, same-team and not-visible entities, then returns the one whose
   /// direction from the hero has the largest dot product with the stick, the smallest angle
   /// whatever its distance. Example: for direction (1, 0), an entity at offset (10, 0) scores 1
   /// and beats one at (3, 1), about 0.95. Returns null when none qualify.
   /// </summary>
   public Entity FindPadTargetInDirection(IHeroControllable hero, Vector2 direction) {
      direction.Normalize();

      List<Entity> possibleTargets = QTree.QuadTreeFinder.FindTriangle(hero.QuadTreePosition, hero.QuadTreePosition + direction * hero.VisibilityRange * 2, hero.VisibilityRange * 2);
      float maxDot = -1f;
      Entity target = null;

      foreach (Entity entity in possibleTargets) {
         if (!entity.IsTargetable || entity.EntityTeam == hero.EntityTeam || !entity.MainRenderer.isVisible) {
            continue;
         }

         Vector2 entityDirection = (entity.QuadTreePosition - hero.QuadTreePosition).normalized;
         float dot = Vector2.Dot(entityDirection, direction);

         if (maxDot < dot) {
            maxDot = dot;
            target = entity;
         }
      }

      return target;
   }

   /// <summary>
   /// Does nothing when the hero already has an attack target or a selection. Otherwise it selects
   /// the first eligible enemy in the order FindCircle returns them within twice the visibility
   /// range, which is not necessarily the nearest.
   /// </summary>
   private void HighlightFirstTarget() {
      if (Hero.AttackTarget != null || SelectionManager.instance.SelectedEntity != null) {
         return;
      }

      Entity target = null;
      var entities = QTree.QuadTreeFinder.FindCircle(Hero.QuadTreePosition, Hero.VisibilityRange * 2);
      foreach (Entity entity in entities) {
         if (!entity.IsTargetable || entity.EntityTeam == hero.EntityTeam || !entity.MainRenderer.isVisible) {
            continue;
         }

         target = entity;
         break;
      }
      if (target != null) {
         SelectionManager.instance.Select(target);
      }
   }

   /// <summary>
   /// Picks another eligible enemy, excluding the current selection. The reference is a unit vector
   /// toward the current selection, or the hero's normalized position when nothing is selected.
   /// Each candidate scores the length of its offset from the hero minus that vector, and the
   /// smallest wins. Example: with reference (1, 0), offset (2, 0) scores 1 and beats offset (0,
   /// 1.5), which scores about 1.80.
   /// </summary>
   private void HighlightNextTarget(int i) {
      var entities = QTree.QuadTreeFinder.FindCircle(Hero.QuadTreePosition, Hero.VisibilityRange * 2);
      Entity closest = null;

      Vector2 direction = Hero.QuadTreePosition.normalized;
      if (SelectionManager.instance.SelectedEntity != null) {
         direction = (SelectionManager.instance.SelectedEntity.LocalEntity.QuadTreePosition - Hero.QuadTreePosition).normalized;
      }

      float minDistance = Mathf.Infinity;
      foreach (Entity entity in entities) {
         if (!entity.IsTargetable || entity.EntityTeam == Hero.EntityTeam || !entity.MainRenderer.isVisible || (SelectionManager.instance.SelectedEntity != null && entity.Id == SelectionManager.instance.SelectedEntity.Id)) {
            continue;
         }

         Vector2 dir = (entity.QuadTreePosition - Hero.QuadTreePosition);
         var offset = dir - direction;
         float distance = offset.magnitude;
         if (distance < minDistance) {
            minDistance = distance;
            closest = entity;
         }
      }
      if (closest != null) {
         SelectionManager.instance.Select(closest);
      }
   }

   /// <summary>
   /// A null entity clears the hero's attack target directly; any other entity goes to the input
   /// dispatcher's AttackOrFollow with true as its second argument.
   /// </summary>
   private void AttackTarget(Entity e) {
      if (e != null) {
         PlayerManager.InputDispatcher.AttackOrFollow(e, true);
      } else {
         Hero.AttackTarget = null;
      }
   }

   /// <summary>
   /// Acts only in pad input mode. If the local hero has auto-targeting on, it turns it off and
   /// caches the first vendor of the hero's team for IsInGameShopOpen. With no cached vendor,
   /// IsInGameShopOpen reads false.
   /// </summary>
   void OnGameStart() {
      if (InputManager.InputType == InputType.Pad) {
         if (PlayerManager.instance.LocalHero != null) {
            if (PlayerManager.instance.LocalHero.IsAutoTargetEnabled) {
               PlayerManager.instance.LocalHero.IsAutoTargetEnabled = false;
               var vendors = new List<Entity>(EntityManager.instance.GetEntitiesOfType(PlayerManager.instance.LocalHeroTeam, EType.Vendor));
               if (vendors.Count > 0 && vendors[0] != null) {
                  // The 'as' cast leaves _teamVendor null when that entity is not a VendorEntity.
                  _teamVendor = vendors[0] as VendorEntity;
               }
            }
         }
      }
   }

   VendorEntity _teamVendor;

   /// <summary>
   /// False until OnGameStart caches a vendor; after that it follows that vendor's IsShopOpened.
   /// </summary>
   bool IsInGameShopOpen {
      get { return _teamVendor != null && _teamVendor.IsShopOpened; }
   }

   public bool IsAttackPressed {
      get { return isAttackPressed; }
   }

   /// <summary>
   /// Attack state shared by the X handling and the attack coroutines. isAttackPressed keeps
   /// StopAttack from running, isSingleAttack blocks X input for one attack interval, and
   /// isConstantAttackStarted allows one delayed-attack start per hold.
   /// </summary>
   bool isAttackPressed = false;
   bool isSingleAttack = false;
   bool isConstantAttackStarted = false;
   bool debugPad = false;

   /// <summary>
   /// Unity calls this in the editor while the object is selected. It previews targeting for the
   /// right stick, or the left stick when the right is within half deflection, using the summed
   /// any-pad values.
   /// </summary>
   void OnDrawGizmosSelected() {
      if (Hero == null) {
         return;
      }

      Vector2 rightStick = new Vector2(getAnalog(ControllerAnalogs.RIGHTX), -getAnalog(ControllerAnalogs.RIGHTY));
      if (Mathf.Abs(rightStick.x) > 0.5f || Mathf.Abs(rightStick.y) > 0.5f) {
         DrawPadTargetInDirection(Hero, rightStick);
      } else {
         Vector2 leftStick = new Vector2(getAnalog(ControllerAnalogs.LEFTX), -getAnalog(ControllerAnalogs.LEFTY));
         if (Mathf.Abs(leftStick.x) > 0.5f || Mathf.Abs(leftStick.y) > 0.5f) {
            DrawPadTargetInDirection(Hero, leftStick);
         }
      }
   }

   /// <summary>
   /// Draws a triangle with its apex at the hero and its base centred on the point direction times
   /// VisibilityRange ahead, reaching VisibilityRange to each side, then rings the found target in
   /// green with radius 1.5. Example: a hero at (0, 0) with direction (1, 0) and range 10 gives end
   /// (10, 0), normal (0, -10) and corners (10, -10) and (10, 10).
   /// </summary>
   public void DrawPadTargetInDirection(IHeroControllable hero, Vector2 direction) {
      Vector2 start = hero.QuadTreePosition;
      Vector2 end = hero.QuadTreePosition + direction * hero.VisibilityRange;
      Vector2 dif = end - start;
      Vector2 normal = new Vector2(dif.y, -dif.x).normalized * hero.VisibilityRange;
      Vector2 p1 = new Vector2(end.x, end.y) + normal;
      Vector2 p2 = new Vector2(end.x, end.y) - normal;
      Vector2 start2 = new Vector2(start.x, start.y);

      Gizmos.color = Color.red;
      DrawLine2D(p1, p2);
      DrawLine2D(p2, start2);
      DrawLine2D(start2, p1);

      Entity target = FindPadTargetInDirection(hero, direction);
      if (target != null) {
         Gizmos.color = Color.green;
         Gizmos.DrawWireSphere(target.Position, 1.5f);
      }
   }

   /// <summary>
   /// Maps the 2D quadtree plane to world space, with 2D y as world z, and draws one unit above the
   /// hero's height.
   /// </summary>
   void DrawLine2D(Vector2 p1, Vector2 p2) {
      Gizmos.DrawLine(new Vector3(p1.x, Hero.Position.y + 1, p1.y), new Vector3(p2.x, Hero.Position.y + 1, p2.y));
   }
}
