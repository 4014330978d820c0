/*
 * Drives a controllable entity that can move, building on the attacking entity it extends. It
 * keeps the move target, joystick direction, predicted path, and the slide, bind and fly timers;
 * the synced setters report changes through OnPropertyChanged, while the NonSync ones only update
 * local state. Incoming boosts are routed into five separate preferences: move speed, snare, world
 * bane, bleeding and incineration. The state setter, UpdateAnimation and the boost handlers work
 * together so the run animation's speed follows the current move speed. Events report move start
 * and stop, target changes, speed changes, and forced movement.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._Client;
using Assets._Common;
using Assets._Controller;
using Assets._Controllable._EntityPreferences;
using Assets._Network;
using Assets._Network.Codes;
using UnityEngine;
using System;
using Pathfinding;

namespace Assets._Controllable.BasicEntity
{
	public abstract class Mover : Attacker,
	                                   IMoverControllable
	{

		public event MoveTargetPositionChangedHandler onMoveTargetPositionChanged;

		public event Action<IMoverControllable, EntityState> onMoveStart;

		public event Action<IMoverControllable, EntityState> onMoveStopped;

		public event Action<IMoverControllable, float, float> onMoveSpeedChanged;

		public event OnFlyEvent onFlyStart;

		public event Action<IMoverControllable> onFlyEnd;

		public event OnTimeMoveEvent onForceToMoveStart;

		public event Action<IMoverControllable> onForceToMoveEnd;

		protected new void FireEventMoveTargetPositionChanged (IMoverControllable mover, Vector3 tagetPosition)
		{
			if (onMoveTargetPositionChanged != null) {
				onMoveTargetPositionChanged (mover, targetPosition);
			}
		}

		/// <summary>
		/// Move speed plus its boosts; its full value feeds MoveSpeed, the animation speed factor
		/// and the onMoveSpeedChanged event.
		/// </summary>
		protected SimplePreference moveSpeed;

		/// <summary>
		/// Each status is active while its preference's full value is above zero (see IsSnared and
		/// IsWorldBaned).
		/// </summary>
		private SimplePreference snare, worldBane;

		internal SimplePreference bleeding, incineration;

		private Vector3 localTargetPointer;

		protected Vector3 targetPosition;

		private Vector3 targetDirection;

		/// <summary>
		/// Also 0.05 for the scale below; further conditions read this pair.
		/// </summary>
		private float slowdownDistance = 0.6f;

		protected float minMoveScale = 0.05f;

		private GraphUpdateObject lastUnwalkableArea;

		private GraphNode lastNode;

		private bool lastNodeWalkability;

		private Bounds prevBounds;

		private Quaternion globalRotation;

		/// <summary>
		/// Blend rate per second used by TurnAnimationController; it is multiplied by
		/// Time.deltaTime each frame.
		/// </summary>
		public float animatorRotateSpeed = 8f;

		public override void Initialize (IEntityController controller, EntityInitValues initValues, Team team, int entityId = 0)
		{
			// The base runs first so shared setup exists before the preferences are built;
			// initValues must be a MoveAttackerInitValues or the cast throws.
			base.Initialize (controller, initValues, team, entityId);
			moveSpeed = new MSpeedPreference (((MoveAttackerInitValues)initValues).moveSpeed);
			snare = new SimplePreference (0);
			bleeding = new SimplePreference (0);
			worldBane = new SimplePreference (0);
			incineration = new SimplePreference (0);
			onStateChanged += Mover_onStateChanged;
			// When a snare ends, the current state is re-applied so a Run that was shown as Stay
			// gets its run animation back.
			snare.onBoostEnded += snare_onBoostEnded;
			// The observer forwards full-value changes of moveSpeed, including boost changes, to
			// onMoveSpeedChanged.
			new StatObserver (this, moveSpeed).onFullValueChanged += MoveSpeed_onFullValueChanged;
		}

		void snare_onBoostEnded ()
		{
			UpdateAnimation (state, state);
		}

		void MoveSpeed_onFullValueChanged (SimplePreference preference, float fullValueBefore, float fullValueNow)
		{
			if (onMoveSpeedChanged != null) {
				onMoveSpeedChanged (thisMover, fullValueBefore, fullValueNow);
			}
		}

		private void Mover_onStateChanged (EntityState before, EntityState after, IEntityControllable entity)
		{
			// Entering Run reports the previous state and leaving Run reports the new one; a
			// repeated Run to Run change, which the State setter allows, fires both.
			if (after == EntityState.Run && onMoveStart != null) {
				onMoveStart (this, before);
			}
			if (before == EntityState.Run && onMoveStopped != null) {
				onMoveStopped (this, after);
			}
			// Move speed boosts are cleared on death so a respawn does not keep slows or hastes.
			if (after == EntityState.Dead) {
				moveSpeed.ClearBoosts ();
			}
		}

		protected override void InitVisuals (EntityInitValues initVals)
		{
			// A single MoverVisual component serves as the entity, attacker and mover visual.
			entityVisual = this.AddComponentIfMissing<MoverVisual>().Initialize(this, initVals);
			attackerVisual = (AttackerVisual)entityVisual;
			moverVisual = (MoverVisual)entityVisual;
		}

		private void LateUpdate ()
		{
			// This runs in LateUpdate, after Update has turned trans, so the model eases toward
			// that frame's final rotation.
			TurnAnimationController ();
		}

		public override void PostInitialize ()
		{
			base.PostInitialize ();
			// The move target starts at the spawn point, so the entity does not try to walk
			// anywhere when it appears; the NonSync setter sends no property change.
			MoveTargetPositionNonSync = SpawnPoint;
		}

		protected void TurnAnimationController ()
		{
			if (animationController != null) {

				if (cachedAnimationControllerTransform == null) {
					cachedAnimationControllerTransform = ((MonoBehaviour)animationController).transform;
				}

				// With the default rate of 8 at 60 fps, t is about 0.133, so each frame closes
				// roughly 13% of the remaining angle between the model and the entity.
				cachedAnimationControllerTransform.rotation = globalRotation = Quaternion.Slerp (globalRotation, trans.rotation, animatorRotateSpeed * Time.deltaTime);
				if (morphEffect != null) {
					morphEffect.MorphObject.rotation = globalRotation; 
				}
			}
		}

		public bool IsSlowed {
			get{ return moveSpeed.BoostValue < 0; }
		}

		public override bool IsMover {
			get { return true; }
		}

		public override bool IsForcedToMove {
			get {
				// True when the three stop times together add up to more than 1.
				return TimeToStopBind + TimeToStopSlide + TimeToStopFly > 1;
			}
		}

		public override bool IsSlidingOrFlying {
			get {
				return TimeToStopSlide + TimeToStopFly > 1; 
			}
		}

		public List<EntityBoost> MoveSpeedBoosts {
			get {
				moveSpeed.BoostCheck ();
				return moveSpeed.Boosts;
			}
		}

		public float MoveSpeedBoostValue {
			// Sum of all active move speed boosts, positive or negative; 0 when no boost changes
			// the speed.
			get { return moveSpeed.FullValue - moveSpeed.BaseValue; }
		}

		public float MoveSpeedBaseValue {
			get { return moveSpeed.BaseValue; }
		}

		public float TurnSpeed {
			get { return 10f; }
		}

		public override Vector3 FixedPositionNonSync {
			get {
				return Position;
			}

			set {
				// The stale path is dropped and the move target is set to the new point so the
				// entity does not walk back to its old goal; the QTree is then updated.
				thisMover.PredictedPathNonSync = null;
				thisMover.MoveTargetPositionNonSync = value;
				PositionNonSync = value;
				UpdateQTree (true);
			}
		}

		public override Vector3 FixedPosition {
			get {
				return base.FixedPosition;
			}

			set {
				thisMover.PredictedPathNonSync = null;
				base.FixedPosition = value;
			}
		}

		public Vector3 MoveTargetPositionNonSync {
			get { return targetPosition; }
			set { 
				// Any new move order drops the attack target, even when the position is unchanged;
				// the event fires only on a real change.
				AttackTargetNonSync = null;
				if (targetPosition != value) {
					targetPosition = value;
					if (onMoveTargetPositionChanged != null) {
						onMoveTargetPositionChanged (this, value);
					}
				}
			}
		}

		public Vector3 MoveTargetPosition {
			get { return targetPosition; }
			set { 
				AttackTargetNonSync = null;
				if (targetPosition != value) {
					// Unlike the NonSync setter, this one reports the change before it is stored.
					OnPropertyChanged (EntityProperty.MoveTargetPosition, value);
					targetPosition = value;
					if (onMoveTargetPositionChanged != null) {
						onMoveTargetPositionChanged (this, value);
					}
				}
			}
		}

		public Vector3 DirectionOfJoy { 
			get { return targetDirection; }
			set {
				if (targetDirection == value) {
					return;
				}
				OnPropertyChanged (EntityProperty.Direction, value, false);
				// Small joystick input, such as (0.1, 0, 0.05) with |x|+|z| = 0.15, keeps the
				// attack target; only a push above 0.2 cancels it.
				if (Mathf.Abs (value.x) + Mathf.Abs (value.z) > 0.2f) {
					AttackTargetNonSync = null;
				}
				targetDirection = value;
			} 
		}

		public bool IsJoystickInUse {
			get{ return DirectionOfJoy != Vector3.zero; }
		}

		protected override void OnPreferenceChange (Statistics boost)
		{
			base.OnPreferenceChange (boost);
			// The movement speed statistic is added to the base value, not assigned, so each call
			// stacks onto what is already there.
			moveSpeed.BaseValue += boost.GetStatistic (StatisticType.MovementSpeed).Value;
		}

		public override void OnBoostRecieve (EntityBoost boost)
		{
			base.OnBoostRecieve (boost);

			if (boost.type == BoostType.MSpeed) {
				moveSpeed.AddBoost (boost);
				
				// A running entity is switched to Stay and the animation refreshed; after the
				// boost's active time plus 0.1 s the coroutine re-applies the animation if it is
				// running again.
				if (State == EntityState.Run) {
					State = EntityState.Stay;			 
					UpdateAnimation (State, State);
					
					if (State != EntityState.Dead) {
						StartCoroutine (UpdateMovementAnimation (boost.activeTime + 0.1f));
					}
				}
			}

			if (boost.type == BoostType.Snare) {
				snare.AddBoost (boost);
				UpdateAnimation (State, State);

				if (State != EntityState.Dead) {
					StartCoroutine (UpdateMovementAnimation (boost.activeTime + 0.1f));
				}
			}

			if (boost.type == BoostType.Bleeding) {
				bleeding.AddBoost (boost);
			}

			if (boost.type == BoostType.WorldBane) {
				worldBane.AddBoost (boost);				
			}

			if (boost.type == BoostType.Incineration) {
				incineration.AddBoost (boost);				
			}
		}

		public override void OnBoostRemove (EntityBoost boost)
		{
			base.OnBoostRemove (boost);

			if (boost.type == BoostType.MSpeed) {
				moveSpeed.RemoveBoost (boost);

				if (State == EntityState.Run) {
					State = EntityState.Stay;
				}
			}

			if (boost.type == BoostType.Snare) {
				snare.RemoveBoost (boost);
			}

			if (boost.type == BoostType.WorldBane) {
				worldBane.RemoveBoost (boost);
			}

			if (boost.type == BoostType.Bleeding) {
				bleeding.RemoveBoost (boost);
			}

			if (boost.type == BoostType.Incineration) {
				incineration.RemoveBoost (boost);
			}
		}

		public override IEnumerable<EntityBoost> AllCollectedBoosts {
			get {
				// The extra lists are appended lazily; each non-empty one is refreshed with
				// BoostCheck first, and empty ones are skipped.
				IEnumerable<EntityBoost> allBoosts = base.AllCollectedBoosts;
				if (moveSpeed.Boosts.Count > 0) {
					moveSpeed.BoostCheck ();
					allBoosts = allBoosts.Concat<EntityBoost> (moveSpeed.Boosts);
				}
				if (snare.Boosts.Count > 0) {
					snare.BoostCheck ();
					allBoosts = allBoosts.Concat<EntityBoost> (snare.Boosts);
				}
				if (worldBane.Boosts.Count > 0) {
					worldBane.BoostCheck ();
					allBoosts = allBoosts.Concat<EntityBoost> (worldBane.Boosts);
				}
				if (bleeding.Boosts.Count > 0) {
					bleeding.BoostCheck ();
					allBoosts = allBoosts.Concat<EntityBoost> (bleeding.Boosts);
				}
				if (incineration.Boosts.Count > 0) {
					incineration.BoostCheck ();
					allBoosts = allBoosts.Concat<EntityBoost> (incineration.Boosts);
				}
				return allBoosts;
			}
		}

		/// <summary>
		/// Refreshes the run animation once the boost has run out, so its speed factor matches the
		/// new move speed; nothing happens if the entity is no longer running.
		/// </summary>
		private IEnumerator UpdateMovementAnimation (float delay)
		{
			yield return new WaitForSeconds (delay);
			if (State == EntityState.Run) {
				UpdateAnimation (State, State);
			}
		}



		public Vector3[] PredictedPathNonSync {
			set { _predictedPath = value; }
		}

		public Vector3[] PredictedPath { 
			get { return _predictedPath; }
			set { 
				OnPropertyChanged (EntityProperty.PredictedPath, value, false);
				_predictedPath = value;
			}
		}

		public override EntityState State {
			get {
				return state;
			}
			set {
				// A repeat of the same state is ignored, except Run with no move speed boost,
				// which is applied again and fires the event and animation update once more.
				if (state == value && (state != EntityState.Run || MoveSpeedBoostValue != 0)) {
					return;
				}
				if (state != value) {
					// lastStateChangeTime and lastState change only on a real transition, never on
					// a Run repeat.
					lastStateChangeTime = Time.time;
				}
				FireOnEntityStateChange (state, value);
				UpdateAnimation (state, value);
				if (state != value) {
					lastState = state;
				}
				state = value;
			}
		}

		protected override void UpdateAnimation (EntityState before, EntityState after)
		{
			AnimStateBoosts boosts = AnimStateBoosts.None;
			float animSpeedFactor = 1f;
			if (after == EntityState.Attack) {
				// Attack animations speed up with faster attacks but never slow down: an interval
				// of 0.5 gives 2, while an interval of 2 gives 0.5, which is raised to 1.
				animSpeedFactor = 1f / AttackInterval;
				if (animSpeedFactor < 1f) {
					animSpeedFactor = 1f;
				}
			} else if (after == EntityState.Run) {
				if (IsSnared) {
					// A snared entity that is in Run state is animated as standing.
					after = EntityState.Stay;
				} else {
					// With base 5, speed 6 gives 1.2 and FastMove, while speed 4 gives 0.8 and
					// SlowMove; values from 0.99 to 1.01 keep no boost flag.
					animSpeedFactor = MoveSpeed / MoveSpeedBaseValue;
					if (animSpeedFactor > 1.01f) {
						boosts = AnimStateBoosts.FastMove;
					}
					if (animSpeedFactor < 0.99f) {
						boosts = AnimStateBoosts.SlowMove;
					}
				}
			}
			if (animationController != null) {				
				animationController.SetState ((byte)after, animSpeedFactor, -1, 0, boosts);
			}
			if (CurrentMorphEffect != null) {
				CurrentMorphEffect.UpdateAnimation (before, after);
			}
		}

		public float MoveSpeed {
			get {
				// Clamped to a tiny positive value so a slowed entity never reports zero or
				// negative speed to the animation ratio or RotationSpeed.
				return Mathf.Max (moveSpeed.FullValue, 0.000001f);
			}
		}

		public bool IsSnared {
			get{ return snare.FullValue > 0; }
		}

		public override bool IsTargetable {
			get {
				// A world-baned entity cannot be targeted, whatever the base flag says.
				return base.IsTargetable && !IsWorldBaned;
			}
			set { base.IsTargetable = value; }
		}

		public override bool IsWorldBaned {
			get {
				return worldBane.FullValue > 0;
			}
		}

		public bool IsBleeding {
			get { return bleeding.FullValue > 0; }
		}

		public bool IsIncinerated {
			get { return incineration.FullValue > 0; }
		}

		public float RotationSpeed {
			get { return MoveSpeed * 12f; }
		}

		[Obsolete ("Use MoveTargetPosition")]
		public Vector3 TargetPosition { get { return targetPosition; } }

		public void SmartMove (Vector3 target)
		{
			localTargetPointer = target;
		}

		protected IMoverControllable thisMover {
			get { return controller.Entity as IMoverControllable; }
		}

		public override void RotateTowardsNow (Vector3 dir)
		{			
			dir.y = Position.y;
			
			Quaternion quatTo = Quaternion.LookRotation(dir);
			Vector3 euler = quatTo.eulerAngles;
			// Only yaw is kept, so the entity turns around the vertical axis without tilting.
			euler.z = 0;
			euler.x = 0;
			quatTo = Quaternion.Euler(euler);
			trans.rotation = quatTo;
		}

		public void ChangeOnlyTargetPosition(Vector3 pos){
			// Sets the field directly, with no attack target reset, no sync and no event.
			targetPosition = pos;
		}

		#region editor

		protected override void OnDrawGizmosSelected ()
		{
			base.OnDrawGizmosSelected ();
			if (PredictedPath == null || trans == null) {
				return;
			}
			// Draws the predicted path as spheres joined by lines, starting from the current
			// position.
			Vector3 last = Position;
			foreach (var item in PredictedPath) {
				Gizmos.DrawSphere (item, 0.1f);
				Gizmos.DrawLine (item, last);
				last = item;
			}
		}

		#endregion

		#region slide

		private float _maxSlideTime;

		public float MaxSlideTime { 
			get { return _maxSlideTime; }
			set {
				OnPropertyChanged (EntityProperty.MaxSlideTime, value);
				_maxSlideTime = value;
			}
		}

		Vector3 _slideV;

		public Vector3 SlideV {
			get { return _slideV; } 
			set {
				OnPropertyChanged (EntityProperty.SlideV, value);
				_slideV = value;
			}
		}

		public float SlideRangeLeft {
			get;
			set;
		}

		protected float timeToStopSlide;

		public float TimeToStopSlide {
			get { 
				return timeToStopSlide;
			}

			set {
				if (value == timeToStopSlide) {
					return;
				} 
				OnPropertyChanged (EntityProperty.TimeToStopSlide, value);
				timeToStopSlide = value;
				// Every change of the stop time fires onForceToMoveEnd, whatever the new value is.
				if (onForceToMoveEnd != null) {
					onForceToMoveEnd (this);
				}
			}
		}

		private Vector3 _slidePosition;

		public Vector3 SlidePosition
		{
			get { return _slidePosition; } 
			set {
				OnPropertyChanged(EntityProperty.SlidePosition, value);
				_slidePosition = value;
			}
		}
		#endregion

		#region bind

		public float BindSpeed {
			get;
			set;
		}

		public float BindRange {
			get;
			set;
		}

		protected float timeToStopBind;

		public float TimeToStopBind {
			get { return timeToStopBind; }
			set { 
				if (value == timeToStopBind) {
					return;
				}
				OnPropertyChanged (EntityProperty.TimeToStopBind, value);
				timeToStopBind = value;
				if (onForceToMoveEnd != null) {
					onForceToMoveEnd (this);
				}
			}
		}

		private Vector3 _bindPosition;

		public Vector3 BindPosition {
			get { return _bindPosition; }
			set { 
				if (_bindPosition == value) {
					return; 
				}
				OnPropertyChanged (EntityProperty.BindPosition, value);
				_bindPosition = value;
			}
		}


		#endregion

		#region fly

		private Transform cachedAnimationControllerTransform;

		private Vector3[] _predictedPath;

		protected float timeToStopFly;

		public float TimeToStopFly {
			get { 
				return timeToStopFly;
			}
			set {
				if (timeToStopFly == value) {
					return;
				}
				OnPropertyChanged (EntityProperty.TimeToStopFly, value);
				timeToStopFly = value;
				if (timeToStopFly <= 0 && onFlyEnd != null) {
					onFlyEnd (this);
				}
			}
		}

		private float _flyStartTime;

		public float FlyStartTime {
			get { return _flyStartTime; }
			set { 
				if (_flyStartTime == value) {
					return; 
				}
				OnPropertyChanged (EntityProperty.FlyStartTime, value);
				_flyStartTime = value;
			}
		}

		private float _flyOffset;

		public float FlyOffset { 
			get { return _flyOffset; } 
			set { 
				if (_flyOffset == value) {
					return; 
				}
				OnPropertyChanged (EntityProperty.FlyOffset, value);
				_flyOffset = value;
			}
		}

		public virtual void OnSlideToPosition (Vector3 pos, float slideTime = 0.5f)
		{
			if (onForceToMoveStart != null) {
				onForceToMoveStart (this, Position, pos, slideTime);
			}
		}

		public virtual void OnBindToPos (Vector3 pos, float range, float slideSpeed, float time)
		{
			if (onForceToMoveStart != null) {
				onForceToMoveStart (this, Position, pos, time);
			}
		}

		public virtual void OnFlyOverGround (float yOffset, float time)
		{
			if (onFlyStart != null) {
				onFlyStart (this, yOffset, time);
			}
		}

		public bool IsFlying {
			// The stop time is a server timestamp in seconds; flying lasts until server time
			// passes it.
			get { return TimeToStopFly > Singleton<NetworkManager>.instance.ServerTimeInSeconds; }
		}


		private bool isFalling;

		public bool IsFalling {
			get { return isFalling;}
			set { 
				if (isFalling == value) {
					return;
				}
				OnPropertyChanged (EntityProperty.IsFalling, value);
				isFalling = value;
			}
		}

		#endregion

		public override void Reset ()
		{
			if (!Inited) {
				return;
			}
			base.Reset ();
			// -1 puts every forced movement timer in the past, so flying reads false and the
			// property-change and end events fire for values that differed.
			TimeToStopBind = -1;
			TimeToStopSlide = -1;
			TimeToStopFly = -1;
			DirectionOfJoy = Vector3.zero;
		}

		public MoverVisual MoverVisual {
			get { return moverVisual; } 
		}
		protected MoverVisual moverVisual;

		public override void UseSkill (Skill skill, Vector3 position)
		{
			base.UseSkill (skill, position);
			if (skill.TargetingType == Skill.TargetType.Pos) {
				RotateTowardsNow (position - Position);
			}
		}

		public override void UseSkill (Skill skill, Vector3 beg, Vector3 end)
		{
			base.UseSkill (skill, beg, end);
			if (skill.TargetingType == Skill.TargetType.Line) {
				RotateTowardsNow (end - Position);
			}
		}

		public override void UseSkill (Skill skill, Vector3[] points)
		{
			base.UseSkill (skill, points);
			if (skill.TargetingType == Skill.TargetType.Curve) {
				// Facing uses the first curve point, so points must not be empty.
				RotateTowardsNow (points [0] - Position);
			}
		}

		public override void AddBoostLogger (BattleLogger battleLogger)
		{
			base.AddBoostLogger (battleLogger);
			// Each preference gets its own logger tagged with its boost type, so boost changes are
			// recorded per category.
			moveSpeed.logger = new SimplePreferenceLogger (this, battleLogger, BoostType.MSpeed, moveSpeed);
			snare.logger = new SimplePreferenceLogger (this, battleLogger, BoostType.Snare, snare);
			bleeding.logger = new SimplePreferenceLogger (this, battleLogger, BoostType.Bleeding, bleeding);
			worldBane.logger = new SimplePreferenceLogger (this, battleLogger, BoostType.WorldBane, worldBane);
			incineration.logger = new SimplePreferenceLogger (this, battleLogger, BoostType.Incineration, incineration);
		}
	}
}
