/*
 * Drives a remotely controlled moving entity from network tables. UpdateQueues merges timestamped
 * positions into a linked list that this class shares with a NetworkEntityPath component, which is
 * handed the same list in Initialize. UpdateProperties copies slide, bind, fly and fall state into
 * the mover and shifts server times by the network lag. On each controller tick, UpdateController
 * decides whether path following may move the entity and then applies fall and slide corrections
 * to its position.
 */
using System.Collections.Generic;
using Assets._Debug;
using Assets._Manager;
using ExitGames.Client.Photon;
using UnityEngine;

internal abstract class MoverSlaveController : AttackerSlaveController {
	private const byte TimeKey = 0;
	private const byte PositionKey = 7;
	private const byte BeginPosKey = 8;
	private const byte DirectionKey = 9;
	private const byte TargetPositionKey = 14;
	private const byte PredictedPathKey = 21;
	private const byte TimeToStopSlideKey = 53;
	private const byte SlidePositionKey = 54;
	private const byte TimeToStopBindKey = 55;
	private const byte BindPosKey = 56;
	private const byte TimeToStopFlyKey = 57;
	private const byte FlyStartTimeKey = 58;
	private const byte FlyOffsetKey = 59;
	private const byte MaxSlideTimeKey = 67;
	private const byte SlideVKey = 68;
	private const byte IsFallingKey = 73;

	/// <summary>
	/// Pairs of server time and position, kept in non-decreasing time order and read by entityPath.
	/// </summary>
	private LinkedList<KeyValuePair<int, Vector3>> positionQueue;
	private NetworkEntityPath entityPath;
	private Vector3 lastMoverPosOnSlide;
	
	protected abstract Assets._Controllable.BasicEntity.IMoverControllable Mover { get; }

	public override void Initialize() {
		// The queue must exist before entityPath.Initialize, because the path component keeps this
		// same list.
		positionQueue = new LinkedList<KeyValuePair<int, Vector3>>();

		entityPath = this.GetEntityComponent<NetworkEntityPath>();
		// An existing NetworkEntityPath is reused; one is added only when none is found.
		if(entityPath == null)
			entityPath = gameObject.AddComponent<NetworkEntityPath>();
		entityPath.Initialize(Mover, positionQueue);

		base.Initialize();
	}

	/// <summary>
	/// Resets the movement target and path so the mover does not head back toward its pre-respawn
	/// route.
	/// </summary>
	public override void Respawn(Vector3 pos) {
		Mover.MoveTargetPosition = pos;
		Mover.PredictedPath = null;
		entityPath.Reset();

		base.Respawn(pos);
	}

	public override void UpdateQueues(Hashtable hashtable, bool containsAllEntities = false) {
		if(hashtable.ContainsKey(PredictedPathKey)) {
			Mover.PredictedPath = (Vector3[]) hashtable[PredictedPathKey];
			// A new predicted path restarts waypoint following from its first point.
			entityPath.currentWaypointIndex = 0;
		}

		// Enqueue new position
		if(hashtable.ContainsKey(PositionKey) && !hashtable.ContainsKey(BeginPosKey)) {
            int time = (int)hashtable[TimeKey];
            Vector3 pos = (Vector3)hashtable[PositionKey];

            InsertPositionIntoQueue(time, pos);

            // The plain position is removed so the base update does not apply it again.
            hashtable.Remove(PositionKey);
        }
        else if (hashtable.ContainsKey(BeginPosKey))
        {
            // A begin position resets the path before it is queued; unlike the plain position,
            // BeginPosKey stays in the table for the base class.
            entityPath.Reset();
            int time = (int)hashtable[TimeKey];
            Vector3 pos = (Vector3)hashtable[BeginPosKey];

            InsertPositionIntoQueue(time, pos);
        }

		base.UpdateQueues(hashtable, containsAllEntities);
	}

	private void InsertPositionIntoQueue(int time, Vector3 position) {
		// If the queue is empty or the new position is the latest position, add it to the end
		if(positionQueue.Count == 0 || positionQueue.Last.Value.Key < time) {
			if(Singleton<PlayerManager>.instance.LocalHero != null && Mover.Id == Singleton<PlayerManager>.instance.LocalHero.Id)
				if(DebugManager.options[DebugOption.pathlog])
					DebugManager.Log("InsertPositionIntoQueue, time: " + time + ", position: " + position, null, null, DebugManager.LogType.Log);
			positionQueue.AddLast(new KeyValuePair<int, Vector3>(time, position));
		}
		else {
			// Otherwise, iterate through the queue to find its position and insert it there, if it is new
			LinkedListNode<KeyValuePair<int, Vector3>> node = positionQueue.Last;

			// The loop walks back from the tail and stops at the earliest node of the run whose
			// keys exceed time. For example, with times 100, 200 and 300, inserting 250 stops at
			// 300 and inserts before it.
			while(node.Previous != null && node.Previous.Value.Key > time)
				node = node.Previous;

			// A time equal to the tail's time, such as 300 in the list above, is dropped.
			if(node.Value.Key != time) { // New position
				if(Singleton<PlayerManager>.instance.LocalHero != null && Mover.Id == Singleton<PlayerManager>.instance.LocalHero.Id)
					if(DebugManager.options[DebugOption.pathlog])
						DebugManager.Log("InsertPositionIntoQueue (out of order), time: " + time + ", position: "
							+ position, null, null, DebugManager.LogType.Log);
				positionQueue.AddBefore(node, new KeyValuePair<int, Vector3>(time, position));
			}
		}
	}

	protected override Hashtable UpdateProperties(Hashtable hashtable, bool overdue) {
		// The move target is set before the base update; the remaining fields are read from the
		// table the base returns.
		if (hashtable.ContainsKey(TargetPositionKey)) {
			Mover.MoveTargetPosition = (Vector3)hashtable[TargetPositionKey];
		}
		hashtable = base.UpdateProperties(hashtable, overdue);
		if (hashtable.ContainsKey(DirectionKey))
			Mover.DirectionOfJoy = (Vector3)hashtable[DirectionKey];
		if (hashtable.ContainsKey(SlidePositionKey)) {
			Mover.SlidePosition = (Vector3)hashtable[SlidePositionKey];
		}
		if (hashtable.ContainsKey(SlideVKey)) {
			Mover.SlideV = (Vector3)hashtable[SlideVKey];
		}

		if (hashtable.ContainsKey(MaxSlideTimeKey)) {
			Mover.MaxSlideTime = (float)hashtable[MaxSlideTimeKey];
		}

		// For each timing field, -1 means inactive and is stored unchanged. Any other value gets
		// TimeLagInSeconds added, so 12.0 with a lag of 0.15 becomes 12.15.
		if (hashtable.ContainsKey(TimeToStopSlideKey)) {
			Mover.TimeToStopSlide = (float)hashtable[TimeToStopSlideKey];
			if (Mover.TimeToStopSlide != -1)
				Mover.TimeToStopSlide += NetworkManager.TimeLagInSeconds;
		}

		if (hashtable.ContainsKey(BindPosKey)) {
			Mover.BindPosition = (Vector3)hashtable[BindPosKey];
		}

		if (hashtable.ContainsKey(TimeToStopBindKey)) {
			Mover.TimeToStopBind = (float)hashtable[TimeToStopBindKey];
			if (Mover.TimeToStopBind != -1)
				Mover.TimeToStopBind += NetworkManager.TimeLagInSeconds;
		}

		if (hashtable.ContainsKey(TimeToStopFlyKey)) {
			Mover.TimeToStopFly = (float)hashtable[TimeToStopFlyKey];
			if (Mover.TimeToStopFly != -1)
				Mover.TimeToStopFly += NetworkManager.TimeLagInSeconds;
		}

		if (hashtable.ContainsKey(FlyStartTimeKey)) {
			Mover.FlyStartTime = (float)hashtable[FlyStartTimeKey];
			if (Mover.FlyStartTime != -1)
				Mover.FlyStartTime += NetworkManager.TimeLagInSeconds;
		}

		if (hashtable.ContainsKey(FlyOffsetKey)) {
			Mover.FlyOffset = (float)hashtable[FlyOffsetKey];
		}

		if (hashtable.ContainsKey(IsFallingKey)) {
			Mover.IsFalling = (bool)hashtable[IsFallingKey];
		}

		return hashtable;
	}

	/// <summary>
	/// Update this entity's position.
	/// </summary>
	/// <param name="position">The new position to draw to.</param>
	/// <param name="time">The server time at which this position was reported.</param>
	public void UpdatePosition(Vector3 position, int time) {
		if(!isInitialized)
			return;
	}

	public override void UpdateController() {
        // The entity may move while running, or while casting a skill that allows running if its
        // previous state was Run, but only when it is not stunned, snared or world-banned. Because
        // of the trailing ||, IsForcedToMove allows movement regardless of all of these.
        entityPath.CanMove = ((Mover.State == Assets._Controllable.BasicEntity.EntityState.Run) || ((Mover.State == Assets._Controllable.BasicEntity.EntityState.Cast) && (Mover.LastCastedSkill != null && Mover.LastCastedSkill.CanBeCastedInRun && 
			Mover.LastState == Assets._Controllable.BasicEntity.EntityState.Run))) && (!Mover.IsStunned && !Mover.IsSnared && 
			!Mover.IsWorldBaned) || Mover.IsForcedToMove;

		// CanMove is set before the base tick, and the fall and slide corrections run after it.
		// Slide runs last, so its position wins for the frame.
		base.UpdateController();
		UpdateFall();
		UpdateSlide();
	}

	protected void UpdateFly() {
		if (Mover.TimeToStopFly == -1f)
			return;

        // When the fly window has ended, the mover is put back on the ground height and the window
        // is marked inactive with -1.
        if (Mover.TimeToStopFly < NetworkManager.instance.ServerTimeInSeconds)
		{
            Mover.Position = new Vector3(Mover.Position.x, HeightMap.GetHeight(Mover.Position), Mover.Position.z);
            Mover.TimeToStopFly = -1;
		}
		else
		{
			// The height follows a half sine over the window. With a start of 10, a stop of 10.5
			// and a time of 10.25, the angle is 90 degrees and the full FlyOffset applies. At the
			// start and end of the window, the offset is 0.
			Mover.Position = new Vector3(Mover.Position.x, HeightMap.GetHeight(Mover.Position) + Mover.FlyOffset * Mathf.Abs(Mathf.Sin((180 * (NetworkManager.instance.ServerTimeInSeconds - Mover.FlyStartTime) / (Mover.TimeToStopFly - Mover.FlyStartTime)) * Mathf.Deg2Rad)), Mover.Position.z);
		}
	}

    protected void UpdateSlide()
    {
        float serverTimeInSeconds = NetworkManager.instance.ServerTimeInSeconds;
        // Nothing happens when the slide is inactive, has expired, or server time is still 0.
        if (Mover.TimeToStopSlide == -1 || Mover.TimeToStopSlide < serverTimeInSeconds ||
            serverTimeInSeconds == 0)
            return;
		
		// This guard prevents a division by a near-zero slide time.
		if(Mover.MaxSlideTime < 0.0001f)
			return;

        // SlideV is spread over MaxSlideTime. A SlideV of length 5, with a MaxSlideTime of 0.5 and
        // a frame of 0.02 s, moves the mover 0.2 m that frame.
        Vector3 translation = Mover.SlideV * Time.deltaTime / Mover.MaxSlideTime;
        float translationDist = translation.magnitude;
        Mover.SlideRangeLeft = (Mover.SlidePosition - Mover.Position).magnitude;
        
        if (Mover.SlideRangeLeft < 0)
        {
			translation = translation.normalized * (translationDist + Mover.SlideRangeLeft);
        }

        Vector3 endPos = Mover.Position + translation;
        Vector3 samplePosition = AstarPath.active.GetNearest(endPos).clampedPosition;
        if ((endPos - samplePosition).sqrMagnitude > 0.02f) // 0.02f - squared distance -> 0.142 meters
        {
            endPos = samplePosition;
        }
        // The mover's height follows the terrain, but it drops at most 2 units per frame; a flying
        // mover keeps its current height.
        endPos.y = Mathf.Max(HeightMap.GetHeight(endPos), Mover.Position.y - 2.0f); ;
        if (Mover.IsFlying)
            endPos.y = Mover.Position.y;

		Vector3 dir = endPos - Mover.Position;
		dir.y = 0;

		((Assets._Controllable.BasicEntity.Mover)Mover.LocalEntity).RotateTowardsNow(dir);
        Mover.Position = endPos;
        // Pinning the move target to the slid position stops path movement from pulling the mover
        // back.
        Mover.MoveTargetPosition = Mover.Position;
    }

	private void UpdateFall() {
		if(!Mover.IsFalling)
			return;
		
		// The ray starts 1 unit above the mover and casts down up to 1000 units, hitting only the
		// Obstacles layer; a miss leaves the position unchanged.
		LayerMask mask = 1 << LayerMask.NameToLayer("Obstacles");
		RaycastHit hit;
		if (Physics.Raycast(new Ray(Mover.Position + Vector3.up, Vector3.down), out hit, 1000, mask)) {
			Mover.Position = hit.point;
		}
	}

	public Vector3 TargetPosition {
		// An attack target takes priority over the move target.
		get { return Mover.AttackTarget == null ? Mover.MoveTargetPosition : Mover.AttackTarget.Position; }
	}

	public override void SlideToPosition(Vector3 pos, float slideTime = 0.5f) {
		Mover.OnSlideToPosition(pos, slideTime);
	}

	public override void BindToPos(Vector3 pos, float range, float slideSpeed, float time) {
		Mover.OnBindToPos(pos, range, slideSpeed, time);
	}

	public override void FlyOverGround(float yOffset, float time) {
		// Opens a 0.5 s fly window starting now, which UpdateFly's sine arc uses; yOffset and time
		// are also passed to OnFlyOverGround.
		Mover.TimeToStopFly = NetworkManager.instance.ServerTimeInSeconds + 0.5f;
		Mover.FlyOffset = yOffset;
		Mover.FlyStartTime = NetworkManager.instance.ServerTimeInSeconds;
		Mover.OnFlyOverGround(yOffset, time);
	}

	public void OnDrawGizmos() {
	}
}
