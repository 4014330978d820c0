/*
 * Moves a networked entity through timed position samples. Initialize binds the mover and a queue
 * of (server time in ms, position) pairs that is read oldest first. Each Update asks
 * UpdatePositionInterpolated for a position, applies it through PositionNonSync and then turns
 * toward targetDirection. When the samples run out, CalculateVelocity extrapolates from the
 * joystick direction or from the predicted path (through CalculateTargetPoint). The local hero's
 * buffer state is reported to NetworkManager.connectionQuality.
 */
using UnityEngine;
using System.Collections.Generic;

using Assets._Debug;
using Assets._Manager;
using Assets._Controllable.BasicEntity;
using Assets._Network;
using Assets._Network.Tools;

using System.Linq;

public class NetworkEntityPath : BaseEntityPath
{
	#region Constants
	/// <summary>
	/// The stopping distance at the final waypoint. It is also the radius of the gizmo spheres.
	/// </summary>
	private const float endReachedDistance = 0.1F;
	#endregion
	#region Members
	private bool isInitialized;
	private Vector3 dir;
	private Vector3 targetPoint;
	/// <summary>
	/// Stores the caller's list by reference, so Reset also clears the list held by the caller.
	/// </summary>
	private LinkedList<KeyValuePair<int, Vector3>> positionQueue;
	/// <summary>
	/// Stays set after extrapolation gives up, until an interpolated frame clears it.
	/// </summary>
	private bool bufferEnded;
	#endregion
	#region Initialization
	/// <summary>
	/// The mover is also used as the attacker. Reset needs this method to have run, because it
	/// clears the stored queue.
	/// </summary>
	public void Initialize(IMoverControllable controller, LinkedList<KeyValuePair<int, Vector3>> queue)
	{
		mover = controller;
		attacker = controller;
		positionQueue = queue;

		if (mover == null || attacker == null) Debug.LogWarning("Mover or Attacker is null!");

		isInitialized = true;

		OnEnable();
	}

	void Start()
	{
		// so we can disable/enable the script again in the Inspector
	}
	#endregion
	#region Methods

	void OnEnable()
	{
		if(isInitialized)
		{
		}
	}

	public void Update()
	{
		if (!isInitialized || !mover.Active) return;

		var position = UpdatePositionInterpolated(mover.Position);

		// The position is applied even when CanMove is false. Only the rotation below checks
		// CanMove.
		if (position.HasValue) mover.PositionNonSync = position.Value;

		if (!CanMove) return;

		if (DebugManager.options[DebugOption.avoid])
		{
		}

		if (targetDirection != Vector3.zero)
		{
			targetDirection.y = mover.Position.y;

			RotateTowardsSmooth(targetDirection);
		}
	}

	public override void Reset()
	{
		base.Reset();
		positionQueue.Clear();
	}

	public Vector3? UpdatePositionInterpolated(Vector3 position)
	{
		if (positionQueue.Count == 0) return null;

		// Renders behind server time by the interpolation lag plus one frame. For example, 10000
		// ms with a lag of 100 and a 20 ms frame gives 9880.
		int renderTime = Singleton<NetworkManager>.instance.ServerTimeInMilliSeconds - NetworkManager.InterpolationTimeLagInMilliseconds - (int)(Time.deltaTime * 1 * 1000);

		// Drop states that are too old
		while (positionQueue.First.Next != null && positionQueue.First.Next.Value.Key < renderTime)
		{
			// Keeps the last sample whose successor is not older than renderTime, and never
			// removes the final entry.
			positionQueue.RemoveFirst();
		}

		int latestTime = positionQueue.Last.Value.Key;
		Vector3 latestPos = positionQueue.Last.Value.Value;

		// A sample newer than renderTime exists, so the head and its successor bracket renderTime.
		if (CanMove && latestTime > renderTime)
		{
			bufferEnded = false;

			if (Singleton<PlayerManager>.instance.LocalHero != null && mover.Id == Singleton<PlayerManager>.instance.LocalHero.Id)
			{
				NetworkManager.connectionQuality.Buffer = BufferState.Good;
            }

			var lastUpdatePosition = positionQueue.First.Value;
			var newUpdatePosition = positionQueue.First.Next != null
				? positionQueue.First.Next.Value
				: lastUpdatePosition; // if there is no next value, use last value

			var positionTarget = newUpdatePosition.Value;
			var movementTargetTime = newUpdatePosition.Key;

			var positionLast = lastUpdatePosition.Value;
			var movementLastTime = lastUpdatePosition.Key;

			double t1 = movementTargetTime - movementLastTime;
			float t2 = 0;

			// Avoids dividing by zero when there is one sample or two equal times. In that case t2
			// stays 0.
			if (t1 > 0.0001)
			{
				// For example, samples at 1000 and 1100 ms with renderTime 1050 give t2 = 0.5.
				// Vector3.Lerp clamps its factor to [0,1].
				t2 = (renderTime - movementLastTime) / (float)t1;
			}

			var newPosition = Vector3.Lerp(positionLast, positionTarget, t2 * 1.4285715f);
			targetDirection = positionTarget - positionLast;

			var posDif = newPosition - mover.Position;
			var dif = posDif.magnitude;

			// Snaps when beyond the visibility range. Otherwise it closes 70% of the gap each
			// frame.
			if (dif > mover.VisibilityRange) return newPosition;
			return Vector3.Lerp(mover.Position, newPosition, 0.7f);

		}

		// Extrapolates while the newest sample is at most 350 ms behind renderTime and
		// extrapolation has not ended.
		if (CanMove && !bufferEnded && latestTime + 350 > renderTime)
		{
			if (Singleton<PlayerManager>.instance.LocalHero != null && mover.Id == Singleton<PlayerManager>.instance.LocalHero.Id)
			{
				NetworkManager.connectionQuality.Buffer = BufferState.Extrapolate;
        	}
			// CalculateVelocity also rewrites targetDirection, which Update uses for rotation.
			dir = CalculateVelocity(latestPos) * Time.deltaTime * 1.4285715f;
			return Vector3.Lerp(mover.Position, latestPos + dir, 0.7f);
		}

		if (CanMove)
		{
			if (Singleton<PlayerManager>.instance.LocalHero != null && mover.Id == Singleton<PlayerManager>.instance.LocalHero.Id)
			{
				NetworkManager.connectionQuality.Buffer = BufferState.NoBuffer;
			}

			// Returning null leaves the position unchanged, and further extrapolation stops until
			// new samples arrive.
			bufferEnded = true;
			return null;
		}

		targetDirection = latestPos - mover.Position;
		// Eases toward the newest sample. For example, a 20 ms frame closes 0.2 of the gap.
		return Vector3.Lerp(mover.Position, latestPos, Time.deltaTime * 10);
	
	}

    bool IsTargetAlmostReached(Vector3 newestPosition)
    {
        // A squared threshold of 0.3 means a radius of about 0.55 units.
        return (newestPosition - TargetPosition).sqrMagnitude <= 0.3;
    }

	public bool CanMove { get; set; }
	#endregion
	#region Movement

	// Get direction their next target
	protected Vector3 CalculateVelocity(Vector3 currentPosition)
	{
		// Joystick input takes priority over the predicted path.
		if (mover.DirectionOfJoy != Vector3.zero)
		{
			targetDirection = mover.DirectionOfJoy;
			targetPoint = mover.Position + mover.DirectionOfJoy;
		}
		else
		{
			targetPoint = CalculateTargetPoint(currentPosition);

			// Vector3.zero from CalculateTargetPoint means there is no predicted path.
			if (targetPoint == Vector3.zero)
			{
				return targetDirection = Vector3.zero;
			}

			targetDirection = targetPoint - currentPosition;

			float distance = targetDirection.magnitude;

			// Stops only at the final waypoint. CalculateTargetPoint steps past the earlier ones.
			if (currentWaypointIndex == vPath.Count - 1)
			{
				if (distance <= endReachedDistance)
				{
					targetDirection = Vector3.zero;
					return Vector3.zero;
				}
			}
		}

		return targetDirection.normalized * mover.MoveSpeed;
	}

	// Calculate their target to move
	protected Vector3 CalculateTargetPoint(Vector3 currentPosition)
	{
		if (mover.PredictedPath == null || mover.PredictedPath.Length == 0)
		{
			return Vector3.zero;
		}

		// Rebuilt from PredictedPath on every call.
		vPath = mover.PredictedPath.ToList();

		if (vPath.Count == 1)
		{
			// A path of one point becomes [current position, point], so index 1 is valid.
			vPath.Insert(0, currentPosition);
		}

		// Clamps the index into [1, Count-1].
		if (currentWaypointIndex >= vPath.Count)
		{
			currentWaypointIndex = vPath.Count - 1;
		}

		if (currentWaypointIndex <= 1)
		{
			currentWaypointIndex = 1;
		}

		while (true)
		{
			// Advances past waypoints within pickNextWaypointDist on the XZ plane, but never past
			// the last one. For example, path [A,B,C] at index 1 with B in range moves to index 2
			// and stops.
			if (currentWaypointIndex < vPath.Count - 1)
			{
				float dist = XZSqrMagnitude(vPath[currentWaypointIndex], currentPosition);

				if (dist < pickNextWaypointDist * pickNextWaypointDist)
				{
					currentWaypointIndex++;
				}
				else break;
			}
			else break;
		}

		return vPath[currentWaypointIndex];
	}

	protected void RotateTowards(Vector3 dir)
	{
		Quaternion target = Quaternion.LookRotation(dir);

		Vector3 euler = target.eulerAngles;
		euler.z = 0;
		euler.x = 0;
		target = Quaternion.Euler(euler);

		mover.Rotation = target;
	}

	protected void RotateTowardsSmooth(Vector3 dir)
	{
		Quaternion rotation = mover.Rotation;

		Quaternion target = Quaternion.LookRotation(dir);

		// Covers TurnSpeed×deltaTime of the turn each frame, then drops pitch and roll.
		rotation = Quaternion.Slerp(rotation, target, mover.TurnSpeed * Time.deltaTime);

		Vector3 euler = rotation.eulerAngles;
		euler.z = 0;
		euler.x = 0;
		rotation = Quaternion.Euler(euler);

		mover.Rotation = rotation;
	}
	#endregion
#region Debug
	public void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;

		if (vPath == null) return;

		// Lines start at the entity and run through each waypoint in order.
		var prev = mover.Position;

		foreach (var path in vPath)
		{
			Gizmos.DrawSphere(path, endReachedDistance);
			Gizmos.DrawLine(path, prev);

			prev = path;
		}
	}
	#endregion
}
