// Stand-in for the A* Pathfinding Project's old AIPath movement script: every repathRate seconds it
// tries a path search through its Seeker and keeps the path that comes back; the search itself, the
// steering and the moving along the waypoints are left to the subclass.
using System.Collections;
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
public abstract class AIPathOld : MonoBehaviour {
	public float repathRate = 0.5f;
	public bool canSearch = true;
	public bool canMove = true;
	public float turningSpeed = 5;
	/// <summary>A waypoint nearer than this on the ground plane counts as passed.</summary>
	public float pickNextWaypointDist = 2;
	/// <summary>How far ahead on the path the steering aims.</summary>
	public float forwardLook = 1;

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

	public abstract void SearchPath();

	public virtual void OnPathComplete(Path p) {
		canSearchAgain = true;
		if (p.error) return;
		path = p;
		currentWaypointIndex = 0;
		targetReached = false;
	}

	public virtual void OnTargetReached() {
	}

	public abstract void Update();

	protected abstract Vector3 CalculateVelocity(Vector3 currentPosition);

	protected abstract Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b);

	protected abstract void RotateTowards(Vector3 dir);

	protected static float XZSqrMagnitude(Vector3 a, Vector3 b) {
		float dx = b.x - a.x, dz = b.z - a.z;
		return dx * dx + dz * dz;
	}

	public virtual void OnDestroy() {
		if (seeker != null) seeker.pathCallback -= OnPathComplete;
	}
}
