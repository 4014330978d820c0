// Stand-in for the A* Pathfinding Project's old AIPath movement script: every repathRate seconds it
// asks its Seeker for a path to the target, and each frame it moves its transform along that path's
// waypoints at speed, over game time, turning towards where it goes.
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
public class AIPathOld : MonoBehaviour {
	public float repathRate = 0.5f;
	public Transform target;
	public bool canSearch = true;
	public bool canMove = true;
	public float speed = 3;
	public float turningSpeed = 5;
	/// <summary>A waypoint nearer than this on the ground plane counts as passed.</summary>
	public float pickNextWaypointDist = 2;
	/// <summary>How far ahead on the path the steering aims.</summary>
	public float forwardLook = 1;
	public float endReachedDistance = 0.2f;

	protected Seeker seeker;
	protected Transform tr;
	protected Path path;
	protected int currentWaypointIndex;
	protected bool targetReached;
	protected float lastRepath = -9999;
	protected bool canSearchAgain = true;
	protected bool startHasRun;
	protected Vector3 targetPoint;
	protected Vector3 targetDirection;

	IEnumerator repeatSearch;

	protected virtual void Awake() {
		seeker = GetComponent<Seeker>();
		tr = transform;
	}

	protected virtual void Start() {
		startHasRun = true;
		OnEnable();
	}

	/// <summary>Before Start has run this waits, so that Start's own call does the work once.</summary>
	protected virtual void OnEnable() {
		lastRepath = -9999;
		canSearchAgain = true;
		if (!startHasRun) return;
		seeker.pathCallback -= OnPathComplete;
		seeker.pathCallback += OnPathComplete;
		if (repeatSearch != null) StopCoroutine(repeatSearch);
		repeatSearch = RepeatTrySearchPath();
		StartCoroutine(repeatSearch);
	}

	IEnumerator RepeatTrySearchPath() {
		while (true) {
			TrySearchPath();
			yield return new WaitForSeconds(repathRate);
		}
	}

	public virtual void TrySearchPath() {
		if (Time.time - lastRepath >= repathRate && canSearchAgain && canSearch) SearchPath();
	}

	public virtual void SearchPath() {
		if (target == null) return;
		lastRepath = Time.time;
		canSearchAgain = false;
		seeker.StartPath(tr.position, target.position);
	}

	public virtual void OnPathComplete(Path p) {
		canSearchAgain = true;
		if (p.error) return;
		path = p;
		currentWaypointIndex = 0;
		targetReached = false;
	}

	public virtual void OnTargetReached() {
	}

	public virtual void Update() {
		if (!canMove) return;
		Vector3 velocity = CalculateVelocity(tr.position);
		RotateTowards(targetDirection);
		tr.position += velocity * Time.deltaTime;
	}

	/// <summary>
	/// The velocity towards a point forwardLook ahead on the current segment; zero once the last
	/// waypoint is within endReachedDistance, which calls OnTargetReached once per path.
	/// </summary>
	protected virtual Vector3 CalculateVelocity(Vector3 currentPosition) {
		if (path == null || path.vectorPath == null || path.vectorPath.Count == 0) return Vector3.zero;
		List<Vector3> vPath = path.vectorPath;
		if (vPath.Count == 1) vPath.Insert(0, currentPosition);
		currentWaypointIndex = Mathf.Clamp(currentWaypointIndex, 1, vPath.Count - 1);
		while (currentWaypointIndex < vPath.Count - 1 && XZSqrMagnitude(vPath[currentWaypointIndex], currentPosition) < pickNextWaypointDist * pickNextWaypointDist)
			currentWaypointIndex++;

		targetPoint = CalculateTargetPoint(currentPosition, vPath[currentWaypointIndex - 1], vPath[currentWaypointIndex]);
		Vector3 dir = targetPoint - currentPosition;
		dir.y = 0;
		float distance = dir.magnitude;
		targetDirection = dir;
		if (currentWaypointIndex == vPath.Count - 1 && distance <= endReachedDistance) {
			if (!targetReached) {
				targetReached = true;
				OnTargetReached();
			}
			return Vector3.zero;
		}
		// On the last segment the step never carries past the end.
		float step = speed;
		if (currentWaypointIndex == vPath.Count - 1 && Time.deltaTime > 0) step = Mathf.Min(speed, distance / Time.deltaTime);
		return dir.normalized * step;
	}

	/// <summary>The point forwardLook ahead of p's projection on a-b, less p's distance from the segment.</summary>
	protected virtual Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b) {
		a.y = p.y;
		b.y = p.y;
		float length = (a - b).magnitude;
		if (length == 0) return a;
		float onSegment = AstarMath.Clamp01(AstarMath.NearestPointFactor(a, b, p));
		float offSegment = ((b - a) * onSegment + a - p).magnitude;
		float ahead = Mathf.Clamp(forwardLook - offSegment, 0, forwardLook) / length;
		return (b - a) * Mathf.Clamp01(onSegment + ahead) + a;
	}

	/// <summary>Turns about the vertical axis only, by turningSpeed a second.</summary>
	protected virtual void RotateTowards(Vector3 dir) {
		if (dir == Vector3.zero) return;
		Quaternion rotation = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(dir), turningSpeed * Time.deltaTime);
		Vector3 euler = rotation.eulerAngles;
		euler.x = 0;
		euler.z = 0;
		tr.rotation = Quaternion.Euler(euler);
	}

	protected static float XZSqrMagnitude(Vector3 a, Vector3 b) {
		float dx = b.x - a.x, dz = b.z - a.z;
		return dx * dx + dz * dz;
	}

	public virtual void OnDestroy() {
		if (seeker != null) seeker.pathCallback -= OnPathComplete;
	}
}
