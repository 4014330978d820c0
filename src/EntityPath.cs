/*
 * Drives an entity each frame either along an A* path or straight along the local hero's joystick
 * direction, then applies avoidance, turns it to face the direction of travel, and eases its
 * height toward a height map. Path requests go through the Seeker to TargetPosition, which follows
 * an enemy attack target when there is one. OnPathComplete then moves the mover's target to the
 * reachable endpoint. Mover and attacker events turn periodic searching on and off. Initialize
 * must run first, because the inited flag keeps Update and the search methods inert until it does.
 */
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Manager;
using Assets._Maps;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Ext;
using System.Linq;
using UnityEngine;

/// <summary>
/// Moves the entity itself by writing mover.Position in Update, and applies the height separately
/// in SetYPosition.
/// </summary>
[RequireComponent(typeof(Seeker))]
[RequireComponent(typeof(lolAvoidance))]
public class EntityPath
    : AIPathOld
{
    public const int DisableThisAreaForBotsBitMask = 1;

    private IMoverControllable mover;
    private IAttackerControllable attacker;
    private bool? lastNodeWalkability;
    private bool inited;
    /// <summary>
    /// Set by Initialize to a random time 0 to 2 seconds ahead, and reset to 0 whenever Update
    /// finds movement blocked.
    /// </summary>
    private float lastAvoidCheck;
    public float avoidCheckInterval = 0.1f;
    public Vector3 avoidDir;
    public float expectedMax = 1;
    public float maxSqrSpaceBetweenAvoided = 10;
    /// <summary>
    /// Navmesh triangle the entity was last found on; the joystick linecasts start from it and
    /// UpdateMyMeshNode refreshes it.
    /// </summary>
    private TriangleMeshNode MyMeshNode { get; set; }
    private IRaycastableGraph recastGraph;
    private INavmesh groundMesh;
    public float expectedMin;
    private Vector3 lastTargetPosition = Vector3.zero;
    public float moveDistanceSqr = 0;
    public float expectedSqr;
    public float expectedDistance;
    private Vector3 dir;
    private float lastAvoidTime;

    private lolAvoidance Avoidance { get; set; }

    /// <summary>
    /// Waypoints followed by CalculateVelocity, either the seeker path's own list or a new list
    /// holding only the target; when it is the path's list, inserting the current position changes
    /// the path object too.
    /// </summary>
    private List<Vector3> vPath;
    /// <summary>
    /// UpdatePredictedPath publishes at most this many waypoints, starting at the current one.
    /// </summary>
    private int predictedPathMaxNodes = 2;
    /// <summary>
    /// Smoothed height carried between frames; re-synced to the transform while movement is blocked
    /// so the next lerp starts from the real y.
    /// </summary>
    private float lastYSetByHeightMap;
    /// <summary>
    /// Rate per second; at 60 fps about 5 × 0.0167 ≈ 0.083 of the gap to the height map closes each
    /// frame.
    /// </summary>
    public float heightLerpRatio = 5;

    private NNConstraint joyConstraint = NNConstraint.Default;

    /// <summary>
    /// A joystick direction takes priority over combat, returning the move target as is. Otherwise
    /// an enemy attack target is chased, else the move target is used. A negative y is replaced by
    /// the nearest graph point. Callers treat Vector3.zero as having no target.
    /// </summary>
    public Vector3 TargetPosition
    {
        get
        {
            if (mover.DirectionOfJoy != Vector3.zero)
                return mover.MoveTargetPosition;

            Vector3 ret = attacker.AttackTarget != null && attacker.IsEnemy(attacker.AttackTarget)
                              ? attacker.AttackTarget.Position
                              : mover.MoveTargetPosition;


            if (ret.y < 0)
                ret = AstarPath.active.GetNearest(ret).clampedPosition;

            return ret;
        }
    }

    /// <summary>
    /// Initialize may already have been called from outside; the flag keeps setup from repeating.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        if (!inited)
            Initialize();
    }

    /// <summary>
    /// Can be called more than once: the wiring in InitOnce runs a single time, but each call
    /// re-randomizes lastAvoidCheck and re-syncs the smoothed height to the current y.
    /// </summary>
    public void Initialize()
    {
        if (!inited)
            InitOnce();
        
        lastAvoidCheck = UnityEngine.Random.Range(0, 2f) + Time.time;

        lastYSetByHeightMap = tr.position.y;
       
        inited = true;
    }

    /// <summary>
    /// Both fields are the same controller entity seen through two interfaces, so a type that lacks
    /// either interface fails at the cast.
    /// </summary>
    private void InitOnce()
    {
        mover = (IMoverControllable)GetComponent<Entity>().Controller.Entity;
        attacker = (IAttackerControllable)GetComponent<Entity>().Controller.Entity;
        tr = mover.Trans;

        if (mover == null || attacker == null)
            Debug.LogWarning("mover || attacker is null");

        // Avoidance raises onAvoid for nearby entities, which OnAvoidEntity uses to skip
        // waypoints.
        Avoidance = GetComponent<lolAvoidance>().Initialize((Mover)mover.LocalEntity);
        Avoidance.onAvoid += OnAvoidEntity;

        // Only the first graph is used; joystick linecasts and mesh node lookups need it to be
        // raycastable.
        recastGraph = AstarPath.active.graphs[0] as IRaycastableGraph;

        if (recastGraph == null)
            Debug.LogError("[EntityPath] AstarPath.active.graphs[0] is not RecastGraph");

        // Only the local hero listens to the joystick, whose press and release switch its collider
        // and physics on and off.
        if (PlayerManager.instance.LocalHero != null && mover.Id == PlayerManager.instance.LocalHero.Id)
        {
            InputManager.Controller.Joystick.eventJoystickDown += OnJoystickDown;
            InputManager.Controller.Joystick.eventJoystickUp += OnJoystickUp;
        }

        UpdateMyMeshNode(); //Should be called after checking if we're null that can cause a problem
    }

    /// <summary>
    /// With the search debug option off, nothing is set up, including the base enable. After Start
    /// has run, handlers are first removed via OnDisable and then added again, so repeated enables
    /// leave one subscription each.
    /// </summary>
    protected override void OnEnable()
    {
        if (!DebugManager.options[DebugOption.search])
            return;

        base.OnEnable();

        if (startHasRun)
        {
            OnDisable();
            GetComponent<Attacker>().onAttackTargetChanged += HandleNewAttackTargetCallback;
            GetComponent<Mover>().onMoveTargetPositionChanged += HandleMoveTargetPositionChanged;
            return;
        }

    }
    public void OnDisable()
    {
        GetComponent<Attacker>().onAttackTargetChanged -= HandleNewAttackTargetCallback;
        GetComponent<Mover>().onMoveTargetPositionChanged -= HandleMoveTargetPositionChanged;
    }

    /// <summary>
    /// Hides Component.GetComponent for calls made through this class, falling back to the parent
    /// object. For example, a Mover on the parent is still found. Returns null if neither object
    /// has the component.
    /// </summary>
    new public T GetComponent<T>() where T : Component
    {
        T comp = gameObject.GetComponent<T>();
        if (comp == null && transform.parent != null && transform.parent.gameObject != null)
            comp = transform.parent.gameObject.GetComponent<T>();

        return comp;
    }

    /// <summary>
    /// A new move target starts a search at once, then turns periodic searching off until an attack
    /// target change or a moved attack target turns it back on.
    /// </summary>
    public void HandleMoveTargetPositionChanged(IMoverControllable mover, Vector3 targetPosition)
    {
        SearchPath();
        canSearch = false;
    }

    /// <summary>
    /// Only a non-null target re-enables searching; clearing the target leaves canSearch as it was.
    /// </summary>
    private void HandleNewAttackTargetCallback(IAttackerControllable attacker, IEntityControllable target)
    {
        if (target != null)
        {
            canSearch = true;
        }
    }

    /// <summary>
    /// Drops the current path; CalculateVelocity raises the index of -1 to 1 on its next call.
    /// </summary>
    public void Reset()
    {
        path = null;
        targetDirection = Vector3.zero;
        currentWaypointIndex = -1;
    }

    /// <summary>
    /// On release the local hero's collider is disabled and its rigidbody made kinematic, and the
    /// move target collapses to the current position so path following stops there.
    /// </summary>
    private void OnJoystickUp()
    {
        PlayerManager.instance.LocalHero.LocalEntity.collider.enabled = false;
        PlayerManager.instance.LocalHero.LocalEntity.rigidbody.isKinematic = true;
        mover.ChangeOnlyTargetPosition(mover.Position);
    }

    private void OnJoystickDown()
    {
        PlayerManager.instance.LocalHero.LocalEntity.collider.enabled = true;
        PlayerManager.instance.LocalHero.LocalEntity.rigidbody.isKinematic = false;
    }

    /// <summary>
    /// Stops both movement and periodic searching at the destination.
    /// </summary>
    public override void OnTargetReached()
    {
        canMove = false;
        canSearch = false;
    }

    /// <summary>
    /// Re-enables searching when the attack target's position differs from lastTargetPosition, then
    /// defers to the base.
    /// </summary>
    public override void TrySearchPath()
    {
        if (!inited)
            return;

        if (!attacker.Active || attacker.State == EntityState.Dead)
            return;

        if (attacker.HasAttackTarget && attacker.AttackTarget.Position != lastTargetPosition)
            canSearch = true;

        base.TrySearchPath();
    }

    /// <summary>
    /// Zeroes the seeker's penalties for tags 0 to 3, so none of those areas costs extra.
    /// </summary>
    public void SetLane(Lane lane)
    {
        seeker.tagPenalties[0] = 0;
        seeker.tagPenalties[1] = 0;
        seeker.tagPenalties[2] = 0;
        seeker.tagPenalties[3] = 0;
    }

    /// <summary>
    /// Each frame computes velocity from the path or joystick and optionally bends it by avoidance.
    /// While running, or while casting a skill allowed in run, the entity turns to face it. It then
    /// moves by velocity × deltaTime and smooths its height. While blocked, the timers reset and
    /// the height baseline tracks the transform.
    /// </summary>
    public override void Update()
    {
        if (!inited || !mover.Active || !canMove || !DebugManager.options[DebugOption.path]
            || mover.IsStunned || mover.IsSnared || mover.IsFlying)
        {
            lastAvoidCheck = 0;
            expectedSqr = 0;
            lastYSetByHeightMap = tr.position.y;
            return;
        }

        dir = CalculateVelocity(mover.Position);

        if (DebugManager.options[DebugOption.avoid])
            dir = Avoidance.ApplyAvoidance(dir);

        targetDirection.y = mover.Position.y;

        Vector3 movementDirectionOnPlane = dir;
        // Only the heading of this vector matters, since both rotate methods zero pitch and roll
        // afterward.
        movementDirectionOnPlane.y = mover.Position.y;

        // Turning needs the joystick in use or a horizontal component above 0.01, so LookRotation
        // never gets a near-zero direction from the path.
        if (mover.IsJoystickInUse || Math.Abs(movementDirectionOnPlane.x) > 0.01 || Math.Abs(movementDirectionOnPlane.z) > 0.01)
        {
            if (
                mover.State == EntityState.Run
                || (mover.State == EntityState.Cast && mover.LastCastedSkill != null && mover.LastCastedSkill.CanBeCastedInRun)
                )
            {
                // With the turnold option, the slerped turn is used only within avoidCheckInterval
                // of lastAvoidTime; otherwise the facing snaps.
                if (DebugManager.options[DebugOption.turnold] && Time.time < lastAvoidTime + avoidCheckInterval)
                    RotateTowardsOld(movementDirectionOnPlane);
                else
                    RotateTowards(movementDirectionOnPlane);
            }
        }

        // Velocity is in units per second; for example, speed 5 over a 0.02 s frame moves 0.1.
        dir *= Time.deltaTime;

        mover.Position += dir;

        SetYPosition();
    }

    /// <summary>
    /// When an avoided entity covers the current waypoint, the follower skips to the next one. When
    /// it covers the final waypoint, the move target becomes the current position, ending the move.
    /// </summary>
    protected void OnAvoidEntity(IEntityControllable entity)
    {
        if (path == null || path.vectorPath == null)
            return;

        // Falls back to the current position when the index has run past the end of the list.
        Vector3 currentWaypoint = path.vectorPath.Count > currentWaypointIndex ? path.vectorPath[currentWaypointIndex] : mover.Position;

        if (currentWaypointIndex < path.vectorPath.Count - 1)
        {
            if (entity.HasInRange(currentWaypoint))
            {
                currentWaypointIndex++;
                UpdatePredictedPath();
            }
        }
        else if (currentWaypointIndex == path.vectorPath.Count - 1)
        {
            if (entity.HasInRange(currentWaypoint))
                mover.MoveTargetPosition = mover.Position;
        }


    }

    /// <summary>
    /// Slerps toward the direction by turningSpeed × deltaTime each frame, then keeps only the yaw.
    /// </summary>
    protected void RotateTowardsOld(Vector3 dir)
    {
        var rotation = mover.Rotation;
        var newRotation = Quaternion.LookRotation(dir);
        rotation = Quaternion.Slerp(rotation, newRotation, turningSpeed*Time.deltaTime);
        var eulerAngle = rotation.eulerAngles;
        eulerAngle.z = 0;
        eulerAngle.x = 0;
        rotation = Quaternion.Euler(eulerAngle);
        mover.Rotation = rotation;
    }

    /// <summary>
    /// Snaps the facing instantly, with a joystick direction overriding the one given; pitch and
    /// roll are zeroed so the entity stays upright.
    /// </summary>
    protected override void RotateTowards(Vector3 dir)
    {
        if (mover.DirectionOfJoy != Vector3.zero)
            dir = mover.DirectionOfJoy;

        Quaternion rot = Quaternion.LookRotation(dir);
        Vector3 euler = rot.eulerAngles;
        euler.z = 0;
        euler.x = 0;
        rot = Quaternion.Euler(euler);

        mover.Rotation = rot;
    }

    /// <summary>
    /// A zero TargetPosition means there is nothing to path to. Recording lastRepath and clearing
    /// canSearchAgain marks a request as outstanding before it starts.
    /// </summary>
    public override void SearchPath()
    {
        if (!inited || !mover.Active || mover.State == EntityState.Dead || TargetPosition == Vector3.zero)
            return;

        lastRepath = Time.time;

        canSearchAgain = false;

        seeker.StartPath(mover.Position, TargetPosition);
    }

    /// <summary>
    /// Projects p onto segment a–b, then looks ahead along it by forwardLook minus p's distance
    /// from the segment, staying within the segment. E.g. a=(0,0,0), b=(10,0,0), p=(2,0,1),
    /// forwardLook 3: factor 0.2, distance ≈1, lookahead 2/10 = 0.2, giving ≈(4,0.03,0). A
    /// zero-length segment returns a.
    /// </summary>
    protected override Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
    {
        a.y += 0.03f; // for collider height offset
        b.y += 0.03f;
        float magnitude = (a - b).magnitude;
        if (magnitude == 0f)
        {
            return a;
        }
        float num = AstarMath.Clamp01(AstarMath.NearestPointFactor(a, b, p));
        Vector3 a2 = (b - a) * num + a;
        float magnitude2 = (a2 - p).magnitude;
        float num2 = Mathf.Clamp(forwardLook - magnitude2, 0f, forwardLook);
        float num3 = num2 / magnitude;
        num3 = Mathf.Clamp(num3 + num, 0f, 1f);
        return (b - a) * num3 + a;
    }

    /// <summary>
    /// In multiplayer only, publishes waypoints from the current index onward, capped at
    /// predictedPathMaxNodes. For example, 5 waypoints at index 4 gives Min(1, 2) = 1 node.
    /// </summary>
    protected void UpdatePredictedPath()
    {
        if (!NetworkManager.instance.isMultiplayer)
            return;

        mover.PredictedPath = vPath.GetRange(currentWaypointIndex, Math.Min(vPath.Count - currentWaypointIndex, predictedPathMaxNodes)).ToArray();
    }

    /// <summary>
    /// Joystick use bypasses path following. Without a path, the target itself becomes the only
    /// waypoint. A one-point list gets the current position prepended, so index 1 is always a point
    /// to head for. The index is clamped into [1, Count-1], then advanced past waypoints closer
    /// than pickNextWaypointDist on the XZ plane.
    /// </summary>
    protected override Vector3 CalculateVelocity(Vector3 currentPosition)
    {
        if (mover.IsJoystickInUse)
            return CalculateJoysticVelocity(currentPosition);

        if (path == null || path.vectorPath == null || path.vectorPath.Count == 0)
        {
            if (TargetPosition == Vector3.zero)
                return Vector3.zero;

            vPath = new List<Vector3>();

            vPath.Insert(0, TargetPosition);
        }
        else
        {
            vPath = path.vectorPath;
        }

        if (vPath.Count == 1)
            vPath.Insert(0, currentPosition);

        if (currentWaypointIndex >= vPath.Count)
        {
            currentWaypointIndex = vPath.Count - 1;
        }

        if (currentWaypointIndex < 1)
        {
            currentWaypointIndex = 1;
            UpdatePredictedPath();
        }

        while (currentWaypointIndex < vPath.Count - 1)
        {
            float sqrDist = XZSqrMagnitude(vPath[currentWaypointIndex], currentPosition);
            if (sqrDist < pickNextWaypointDist * pickNextWaypointDist)
            {
                currentWaypointIndex++;
                UpdatePredictedPath();
            }
            else break;
        }

        targetDirection = vPath[currentWaypointIndex] - currentPosition;
        targetPoint = vPath[currentWaypointIndex];

        float magD = targetDirection.magnitude;

        // Arrival happens on the last waypoint within 0.316 units: velocity drops to zero, and
        // OnTargetReached fires only while targetReached is still false.
        if (currentWaypointIndex == vPath.Count - 1 && magD <= 0.316f)
        {
            if (!targetReached)
            {
                targetReached = true;
                OnTargetReached();
            }
            return Vector3.zero;
        }

        // Moves at full MoveSpeed toward the waypoint whatever the distance, with no slowing near
        // it.
        return targetDirection.normalized * mover.MoveSpeed;
    }

    /// <summary>
    /// Moves at full speed along the joystick direction, with a navmesh linecast checking each
    /// step. If the step is blocked, velocity is projected onto the wall tangent to slide along it.
    /// If the slide is blocked too, the step is shortened to reach the hit point, capped at
    /// MoveSpeed. The move target is then set one step ahead and the path cleared, so stale
    /// waypoints aren't followed afterward.
    /// </summary>
    public Vector3 CalculateJoysticVelocity(Vector3 currentPosition)
    {
        Vector3 directionOfJoy = mover.DirectionOfJoy;
        directionOfJoy.Normalize();

        Vector3 targetVelocity = directionOfJoy * mover.MoveSpeed;
        Vector3 intendedTranslation = targetVelocity * Time.deltaTime;
        Vector3 intendedPoint = tr.position + intendedTranslation;

        UpdateMyMeshNode();

        GraphHitInfo hit;

        //Do not allow the agent to pass through walls
        bool walkedAgainstWall = recastGraph.Linecast(tr.position, intendedPoint, MyMeshNode, out hit);

        if (!walkedAgainstWall)
        {
            targetDirection = targetVelocity; //for missile
        }
        else
        {
            // Keeps only the part along the wall; for example, velocity (3,0,4) with tangent
            // (1,0,0) becomes (3,0,0).
            targetVelocity = VectorProjection(targetVelocity, hit.tangent);
            intendedPoint = tr.position + targetVelocity * Time.deltaTime;

            walkedAgainstWall = recastGraph.Linecast(tr.position, intendedPoint, MyMeshNode, out hit);
            if (!walkedAgainstWall)
            {
                targetDirection = targetVelocity; //for missile
            }
            else
            {
                //Treating like a wall
                //We have hit the wall. Don't bother moving yet.
                intendedTranslation = (hit.point - tr.position);
                // Turns the remaining distance back into a velocity: 0.05 units over 0.02 s gives
                // 2.5, which is then capped at MoveSpeed.
                targetVelocity = intendedTranslation / Time.deltaTime;
                targetVelocity = Vector3.ClampMagnitude(targetVelocity, mover.MoveSpeed);

                //This is for missile.
                //We should move to the hit point and it's obvious, not projection on the wall. Accuracy is important.
                targetDirection = targetVelocity;
            }
        }

        // The 0.01 added to the squared speed absorbs floating-point error.
        if (targetDirection.sqrMagnitude > mover.MoveSpeed * mover.MoveSpeed + 0.01)
            Debug.LogError("translation:" + targetDirection.magnitude + " should be no greater than " + mover.MoveSpeed
             + ", hit.point - tr.position magnitude:" + (hit.point - tr.position).magnitude, this);

        mover.ChangeOnlyTargetPosition(mover.Position + targetDirection * Time.deltaTime);
        this.path = null;


        return targetDirection;
    }

    /// <summary>
    /// Normalize turns a near-zero baseVector into zero, so the projection is then zero too.
    /// </summary>
    private Vector3 VectorProjection(Vector3 projectedVector, Vector3 baseVector)
    {
        baseVector.Normalize();
        float length = Vector3.Dot(projectedVector, baseVector);
        return baseVector * length;
    }

    /// <summary>
    /// On a path error, the entity stops where it stands. While running, the move target moves to
    /// the path's last point, lifted to height-map height, so it matches the reachable endpoint.
    /// </summary>
    public override void OnPathComplete(Path _p)
    {
        base.OnPathComplete(_p);

        if (_p.error)
        {
            Debug.LogWarning("[Pathfinding] Path error in: " + mover, mover.LocalEntity);
            mover.ChangeOnlyTargetPosition(mover.Position);
            return;
        }

        if (mover.State == EntityState.Run && _p.vectorPath.Count > 0)
        {
            mover.ChangeOnlyTargetPosition(HeightMap.CalcPositionWithHeight(_p.vectorPath[_p.vectorPath.Count - 1]));
        }
    }


    /// <summary>
    /// Editor drawing of the current velocity scaled by 20, the avoidance direction, and the
    /// current navmesh triangle.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position + dir * 20, 0.1f);
        Gizmos.DrawLine(transform.position, transform.position + avoidDir * 20);

        DrawMyMeshNodeGizmo();
    }

    private void DrawMyMeshNodeGizmo()
    {
        if (MyMeshNode == null)
            return;

        Gizmos.color = Color.magenta;
        Vector3 v1, v2, v3;

        GetVerticesFromMeshNode(out v1, out v2, out v3);

        Gizmos.DrawLine(v1, v2);
        Gizmos.DrawLine(v2, v3);
        Gizmos.DrawLine(v3, v1);
    }

    private void GetVerticesFromMeshNode(out Vector3 v1, out Vector3 v2, out Vector3 v3)
    {
        v1 = (Vector3)MyMeshNode.GetVertex(0);
        v2 = (Vector3)MyMeshNode.GetVertex(1);
        v3 = (Vector3)MyMeshNode.GetVertex(2);
    }

    /// <summary>
    /// The first lookup searches the first graph. After that, the node is kept while it still
    /// contains the position, and otherwise the nearest node is searched with the previous one
    /// passed in. Exceptions are logged rather than thrown, so movement keeps running.
    /// </summary>
    private void UpdateMyMeshNode()
    {
        try
        {
            if (MyMeshNode == null)
                MyMeshNode = recastGraph.GetNearest(tr.position, joyConstraint).node as TriangleMeshNode;
            else if (!recastGraph.ContainsPoint(MyMeshNode, tr.position))      
                MyMeshNode = AstarPath.active.GetNearest(tr.position, joyConstraint, MyMeshNode).node as TriangleMeshNode;

            if (MyMeshNode == null)
                Debug.LogError("[EntityPath] No mesh node found for MyMeshNode. Check constraints?", this);
        }
        catch (Exception ex)
        {
            Debug.LogError((MyMeshNode == null ? "null" : MyMeshNode.GetType().ToString()) + " " + (recastGraph == null ? "null" : recastGraph.GetType().ToString()) + " " + ex);
        }
    }

    /// <summary>
    /// Each frame closes the fraction heightLerpRatio × deltaTime, clamped to 1, of the gap between
    /// the stored y and the height map. For example, 0 → 1 with ratio 5 at 0.02 s gives 0.1. Only
    /// the stored value feeds the lerp, so other changes to y are overwritten.
    /// </summary>
    private void SetYPosition()
    {
        Vector3 pos = tr.position;
        pos.y = lastYSetByHeightMap = Mathf.Lerp(lastYSetByHeightMap, HeightMap.GetHeight(pos), Mathf.Clamp01(heightLerpRatio * Time.deltaTime));
        tr.position = pos;
    }

    /// <summary>
    /// Unsubscribes from avoidance and, for the local hero only, from the joystick events, checking
    /// each manager for null first since teardown order can leave them unset.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        if (Avoidance != null)
            Avoidance.onAvoid -= OnAvoidEntity;

        if (mover != null && mover.EntityType == EType.Hero && PlayerManager.instance != null && PlayerManager.instance.LocalHero != null
            && mover.Id == PlayerManager.instance.LocalHero.Id && InputManager.Controller != null
            && InputManager.Controller.Joystick != null)
        {
            InputManager.Controller.Joystick.eventJoystickDown -= OnJoystickDown;
            InputManager.Controller.Joystick.eventJoystickUp -= OnJoystickUp;
        }
    }
}
