/*
 * Drives a two-level camera rig: the parent container slides over the ground, while the child's
 * local height sets the zoom, and the tilt, field of view and depth offset are derived from that
 * height every frame. Pointer and joystick handlers only reset or record drag state; Update does
 * all the motion in a fixed order: container height easing, zoom easing, derived angles, drag or
 * inertia, joystick follow, smooth look-at, bounding-rect refresh, entity centering, forced
 * target, and finally the map limit. Later steps in that order win within a frame. Update does
 * nothing while Locked. Start disables both the component and the camera until the game state
 * becomes PlayingGame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.maps;
using _GUI._Daikon.Screen;
using _GUI._Daikon.HUD;
using Assets._Manager;
using Assets._Debug;
using Assets._Controllable.BasicEntity;
using QTree;

public class CameraController : Singleton<CameraController>
{
    /// <summary>
    /// While set, Update retargets the smooth look-at to this transform every frame, and pointer
    /// dragging is skipped.
    /// </summary>
    public Transform forceLookAtTrans = null;

	[HideInInspector]
	public Transform trans;
	[HideInInspector]
	public Transform transContainer;
    [HideInInspector]
    public Camera cam;

    public Renderer selectorRenderer;
    
    /// <summary>
    /// Both vectors are sizes in inches (pixels divided by DPI); Start fills them only when the
    /// screen reports a DPI.
    /// </summary>
    public Vector2 factorTestPhysicalScreen;
    public Vector2 currentPhysicalScreen;

    /// <summary>
    /// Scales the pointer move vector into drag velocity, and scales that velocity again when it is
    /// applied to the container.
    /// </summary>
    public float moveCursorFactor;
	/// <summary>
	/// Lerp fraction per frame that bleeds the drag velocity toward zero after release; 0.01 keeps
	/// 99% each frame.
	/// </summary>
	public float moveSlowDownFactor = 0.01f;
	/// <summary>
	/// Lerp fraction that blends each frame's new drag velocity into moveV; 0.2 moves it 20% of the
	/// way.
	/// </summary>
	public float cameraDamping = 0.2f;

    /// <summary>
    /// x is added to world x and y to world z, so the container sits offset from the point being
    /// looked at; GetCenterPoint and LookingAt subtract it back.
    /// </summary>
    public Vector2 lookAtOffset;
	public Vector2 boundingRectSize;

    float minDistance_bak;

    public bool freeCamera = false;
    /// <summary>
    /// Layer tested by the map-limit raycast from the container toward the map middle.
    /// </summary>
    public LayerMask limitMovementLayer;
	
	public float noDPIMoveScale = 1f;
	public float maxMoveScale = 3;
	public float maxMoveSpeed = 2;
	public float smoothMoveSpeed = 8f;
	public float smoothMoveSpeedOnJoy = 2f;
	
	/// <summary>
	/// Target local height of the container, which Update eases toward.
	/// </summary>
	public float fixedContainerHeight = 5.5f;

	/// <summary>
	/// Range for wantedPosY, the child's local height; maxDistance is fully zoomed out.
	/// </summary>
	public float maxDistance = 5.35f; 
	public float minDistance = 3f;

	/// <summary>
	/// Tilt and field of view used at maxDistance; Update lowers both as the camera moves in.
	/// </summary>
	public float maxRotationX = 48f;

	public float maxFOV = 48f;
	private bool enabledZoom = true;
	private bool limitCamera = true;
	private bool moveCamera = true;
    /// <summary>
    /// Current drag velocity on the ground plane; it persists after release as inertia.
    /// </summary>
    private Vector3 moveV;

	private Vector3 lastClickCursorPos;
	private Vector3 lastClickDownPos;
	private Vector3 lastCursorPos;
	private Vector3 cursorPos;
	private Vector3 currPos;

    /// <summary>
    /// Built in Awake from the "CameraCollider" layer; used to raycast pointer positions onto the
    /// ground.
    /// </summary>
    private LayerMask rayMask;

    private float lastBoundingUpdateTime = 0;
	private BoundingRect boundingRect;
    private bool isHolding = false;

    [SerializeField]
    private bool enabledSmoothLookAt = false;
    [SerializeField]
    private Vector3 smoothTargetPoint;

	/// <summary>
	/// SwipeMove pushes the smooth target by swiftV times this factor times the caller's scale.
	/// </summary>
	public float swipeFactor;
	private Vector3 swiftV;

    [SerializeField]
    private bool characterCentering = false;
    [SerializeField]
    private bool swipeCenteringMode = false;
	/// <summary>
	/// Entity that Update follows while CharacterCentering is on; set through SetCenteringOnEntity.
	/// </summary>
	private IEntityControllable centeredEntity = null;

    /// <summary>
    /// Both are computed once in Start from the physical screen size.
    /// </summary>
    float moveSpeedScale;
    float scrollSpeedScale;



    //dystans od poczatowego punktu kamery
    float wantedContainerPosY = 0;
	/// <summary>
	/// Child local x, applied unchanged every frame.
	/// </summary>
	float wantedPosX = 0;
	float wantedPosY = 0;
	float wantedPosZ = 0;

    /// <summary>
    /// Added to the derived child z each frame.
    /// </summary>
    float wantedPosZOffset = 0;

    float wantedRotX = 0;
	/// <summary>
	/// Added to the derived tilt each frame.
	/// </summary>
	float wantedRotXOffset = 0;
	float wantedRotY = 0;
	float wantedFOV = 0;

	/// <summary>
	/// sqrt(maxDistance / wantedPosY), so 1 at 5.35 and about 1.34 at 3; it speeds dragging up when
	/// zoomed in.
	/// </summary>
	float zoomCameraSpeedFactor = 1;


    Vector3 drawBegin = Vector3.zero;
    Vector3 drawEnd = Vector3.zero;

    float heightRaycastTime;

    /// <summary>
    /// How much swipe is performed by player
    /// </summary>
    private float swipeTime = 0;

    /// <summary>
    /// Zoom impulse: added to wantedPosY each frame, then shrunk to 38%.
    /// </summary>
    float moveF = 0;

    private static float unlockCameraDistance = 3;

	/// <summary>
	/// Requires a parent transform, because the container is that parent.
	/// </summary>
	protected override void Awake(){
		base.Awake();
        trans = transform;
        transContainer = transform.parent;
        moveV = Vector3.zero;
        cam = camera;
        rayMask = (LayerMask)(1 << LayerMask.NameToLayer("CameraCollider"));
	}

    bool registeredPointerEvents = false;
    bool registeredJoystickEvents = false;

    /// <summary>
    /// Podciaganie kamery pod bohatera w przypadku gdy kontroler jest wlaczony i nie jest uzywany przez gracza
    /// </summary>
    bool rubberCamera = false;
    float rubberCameraFactor;

    /// <summary>
    /// Pointer handlers are attached only for mouse or touch, and joystick handlers always; the
    /// main-pointer-up event is also routed to OnPointerDown. Pass the same type to
    /// UnregisterEvents to detach exactly what was attached.
    /// </summary>
    public void RegisterEvents(InputType type)
    {
        if (type == InputType.Mouse || type == InputType.Touch)
        {	
			InputManager.PointerController.eventPointerUp += OnPointerUp;
			InputManager.PointerController.eventPointerDown += OnPointerDown;
			InputManager.PointerController.eventPointerHold += OnPointerHold;
			InputManager.PointerController.eventMainPointerUp += OnPointerDown;
        }

		InputManager.Controller.Joystick.eventJoystickUp += OnJoystickUp;
		InputManager.Controller.Joystick.eventJoystickDown += OnJoystickDown;
		InputManager.Controller.Joystick.eventJoystickHold += OnJoystickHold;
    }

    public void UnregisterEvents(InputType type)
    {
        if (type == InputType.Mouse || type == InputType.Touch)
        {	
			InputManager.PointerController.eventPointerUp -= OnPointerUp;
			InputManager.PointerController.eventPointerDown -= OnPointerDown;
			InputManager.PointerController.eventPointerHold -= OnPointerHold;
			InputManager.PointerController.eventMainPointerUp -= OnPointerDown;
        }

		InputManager.Controller.Joystick.eventJoystickUp -= OnJoystickUp;
		InputManager.Controller.Joystick.eventJoystickDown -= OnJoystickDown;
		InputManager.Controller.Joystick.eventJoystickHold -= OnJoystickHold;
    }

    /// <summary>
    /// moveSpeedScale = 2.7 - (|reference|/2 - |screen|)/50. The reference diagonal is about 19.39,
    /// so a 5-inch diagonal gives 2.7 - 4.70/50 ≈ 2.61, and scrollSpeedScale = 10000/5 = 2000.
    /// </summary>
    void Start ()
	{		
		if (Screen.dpi != 0) {
			currentPhysicalScreen = new Vector2(Screen.width / Screen.dpi, Screen.height / Screen.dpi);
			Debug.Log(currentPhysicalScreen + " << currentPhysicalScreen");

			factorTestPhysicalScreen = new Vector2(15.515152f, 11.636364f);
		}

		if (Screen.dpi != 0) {
            moveSpeedScale = 2.7f - ((factorTestPhysicalScreen.magnitude / 2f) - currentPhysicalScreen.magnitude) / 50f;
			scrollSpeedScale = 10000f / currentPhysicalScreen.magnitude;
			
			Debug.Log("Physical move scale "+ moveSpeedScale);
		}
		else {
			moveSpeedScale = noDPIMoveScale;
			scrollSpeedScale = 2f;
		}
        

        // Clamps wantedPosY to the current child height within the zoom range, and sets the drag
        // speed factor.
        Zoom(0);

		wantedContainerPosY = fixedContainerHeight;

        //Eventy ladowania
        PersistentSingleton<GameStateManager>.instance.onStateChange += instance_onStateChange;

        // The rig stays off through loading; instance_onStateChange turns it back on.
        camera.enabled = enabled = false;
    }

    /// <summary>
    /// Only turns the camera on; leaving PlayingGame does not turn it off here.
    /// </summary>
    void instance_onStateChange(GameStateType before, GameStateType after)
    {
        if (after == GameStateType.PlayingGame)
        {
            camera.enabled = enabled = true;
        }
    }

    /// <summary>
    /// Console command; it jumps the camera to the local hero and returns an empty result.
    /// </summary>
    public static object CMDLookAtPlayer(params string[] args)
	{
		Singleton<CameraController>.instance.LookAtPoint ( Singleton<PlayerManager>.instance.LocalHero.Position );
		return string.Empty;
	}
	
	public void OnPointerUp(int fingerID, Vector2 position) {}
	/// <summary>
	/// For the main pointer, it zeroes inertia unless a drag is already running, and records the
	/// press point as both the click and the current cursor position. Nothing is recorded while no
	/// game layout exists.
	/// </summary>
	public void OnPointerDown(int fingerID, Vector2 position) {
        swipeTime = 0;
        if (PersistentSingleton<GUIManager>.instance.GameLayout == null)
            return;
		
		if ( fingerID == InputManager.PointerController.MainPointerId) {
			
			if (!isHolding) {
				moveV = Vector3.zero;
			}

            lastClickCursorPos = cursorPos = position;
		}
	}
	public void OnPointerHold(int fingerID, Vector2 position) {}
	public void OnJoystickUp() {}
	public void OnJoystickDown() {}
	/// <summary>
	/// Joystick use cancels any remaining drag inertia.
	/// </summary>
	public void OnJoystickHold() {
		moveV = Vector3.zero;
	}
	
	void Update ()
	{
		if ( Locked ) return;

		Vector3 lastPos = transContainer.position;
        // Dividing deltaTime by timeScale keeps easing speed roughly unchanged under slow motion;
        // 1 is used when paused, to avoid dividing by zero.
        float ts = 1f;
        if (Time.timeScale != 0) {
            ts = Time.timeScale;
        }
        
        // Easing step = gap × deltaTime × smoothMoveSpeed × 0.2, capped at the gap so it never
        // overshoots. For example, gap 1, 0.02 s and speed 8 give 0.032. The height snaps instead
        // when the loading screen is visible or absent.
        if (Mathf.Abs(wantedContainerPosY - transContainer.localPosition.y) > 0.01f) {

            if (_GUI._Daikon.Screen.UILoadingScreen.instance != null && !_GUI._Daikon.Screen.UILoadingScreen.instance.IsVisible) {
                float d = wantedContainerPosY - transContainer.localPosition.y;
                float m = (d * Time.deltaTime * smoothMoveSpeed * 0.2f) / ts;
                if (Mathf.Abs(m) > Mathf.Abs(d))
                    m = d;
			    transContainer.localPosition = new Vector3(transContainer.localPosition.x, transContainer.localPosition.y + m, transContainer.localPosition.z);
            }
            else {
                transContainer.localPosition = new Vector3(transContainer.localPosition.x, wantedContainerPosY, transContainer.localPosition.z);
            }
            
        }

        // Moves a fraction deltaTime×smoothMoveSpeed of the remaining gap each frame (0.16 at 0.02
        // s). The exact float comparison keeps it stepping by ever smaller amounts.
        if (wantedPosY != trans.localPosition.y)
        {
            float d = wantedPosY - trans.localPosition.y;
            d *= Time.deltaTime * smoothMoveSpeed / ts;
            trans.localPosition = new Vector3(0f, trans.localPosition.y + d, trans.localPosition.z);
        }

        // The impulse decays geometrically: an impulse of 1 adds 0.38, then 0.144 and so on, after
        // which the clamp keeps wantedPosY inside the zoom range.
        moveF *= 0.38f;
        wantedPosY += moveF;
        wantedPosY = Mathf.Min(wantedPosY, maxDistance);
        wantedPosY = Mathf.Max(wantedPosY, minDistance);

        // Squared distance from full zoom-out, divided by 6, using the actual rather than the
        // wanted height. At height 3 this gives 2.35²/6 ≈ 0.92, so FOV ≈ 47.08, tilt ≈ 46.62 plus
        // its offset, and z ≈ 2.42 plus its offset. At 5.35 the values stay at 48, 48 and 1.5.
        float correctedZoom = Mathf.Abs(maxDistance - trans.localPosition.y) * Mathf.Abs(maxDistance - trans.localPosition.y) / 6f;

        wantedFOV = maxFOV;
        wantedFOV -= correctedZoom;

        wantedRotX = maxRotationX;
        wantedRotX -= correctedZoom * 1.5f;
        wantedRotX += wantedRotXOffset;

        wantedPosZ = correctedZoom + 1.5f + wantedPosZOffset;

        trans.localRotation = Quaternion.Euler(wantedRotX, wantedRotY ,0);
        trans.localPosition = new Vector3(wantedPosX, trans.localPosition.y, wantedPosZ);
        
		if (cam.fov != wantedFOV) {
			cam.fov = wantedFOV;
		}

        // With the offroad debug option on, only zoom and angles update; no movement or map limit
        // is applied.
        if (DebugManager.options[DebugOption.offroad]) {
			return;
        }			

        bool hasActiveHero = Singleton<PlayerManager>.instance.LocalHero != null &&
            Singleton<PlayerManager>.instance.LocalHero.State != EntityState.Dead;

        bool heroRunning = Singleton<PlayerManager>.instance.LocalHero != null &&
            Singleton<PlayerManager>.instance.LocalHero.State == EntityState.Run &&
            !Singleton<PlayerManager>.instance.LocalHero.IsStunned &&
            !Singleton<PlayerManager>.instance.LocalHero.IsSnared;

        // Dragging is blocked while pinching, while a joystick drives a living hero, while a skill
        // is being drawn, while the shop locks the camera, or while a target is forced.
        if (InputManager.PointerController == null ||
            (InputManager.PointerController != null && !InputManager.PointerController.IsPinching)) {
    		if (!InputManager.Controller.Joystick.IsEnabled || !hasActiveHero)
            {
    			if(!Singleton<DrawSkillCatcher>.instance.IsDrawingSkillStarted &&
                   !HUDShop.LockCamera &&
                   forceLookAtTrans == null ) {
    				if (InputManager.PointerController != null &&
                        InputManager.PointerController.IsHolding &&
                        !CharacterCentering ) {
                        enabledSmoothLookAt = false;
                        isHolding = true;
                        Vector3 i = Vector3.zero;

                        // This branch is entered only with CharacterCentering false, so the
                        // velocity is always computed here. Each axis is the negated pointer delta
                        // × moveCursorFactor × zoom factor, clamped to ±maxMoveSpeed.
                        if (!CharacterCentering || (SwipeCenteringMode || !hasActiveHero)) {
                            i.x = Mathf.Clamp(-InputManager.PointerController.MainPointerMoveVector.x * moveCursorFactor * zoomCameraSpeedFactor / ts, -maxMoveSpeed, maxMoveSpeed);
                            i.z = Mathf.Clamp(-InputManager.PointerController.MainPointerMoveVector.y * moveCursorFactor * zoomCameraSpeedFactor / ts, -maxMoveSpeed, maxMoveSpeed);
                        }

                        moveV = Vector3.Lerp(moveV, i, cameraDamping);

	     				RaycastHit hit;

                        // Ground points under the press position and under the current main touch
                        // are kept in lastClickDownPos and currPos. With a mouse there are no
                        // touches, so the press ray is reused.
                        Ray ray = cam.ScreenPointToRay(lastClickCursorPos);
                        if (Physics.Raycast(ray, out hit, Mathf.Infinity, rayMask.value)) {
                            lastClickDownPos = hit.point;
                        }

                        for (int i2 = 0; i2 < Input.touches.Length; i2++) {
                            if (Input.touches[i2].fingerId == InputManager.PointerController.MainPointerId) {
                                ray = cam.ScreenPointToRay(Input.touches[i2].position);
                                cursorPos = Input.touches[i2].position;
                                break;
                            }
                        }

 						if (Physics.Raycast(ray, out hit, Mathf.Infinity, rayMask.value)) {
 							currPos = hit.point;
 						} 

						if (!CharacterCentering || (CharacterCentering && moveV.magnitude > 0 && swipeCenteringMode || !hasActiveHero)) {
                            //Added every frame
                            Vector3 m = transContainer.position + moveV * moveCursorFactor;
                            m.y = transContainer.position.y;

                            transContainer.position = m;
						}

                        swipeTime = (Time.time - InputManager.PointerController.LastClickDown) / ts;
					}
                    else {
						// After release, the velocity decays by moveSlowDownFactor each frame, and
						// the container keeps gliding with it.
						moveV = Vector3.Lerp(moveV, Vector3.zero, moveSlowDownFactor);

						isHolding = false;
						transContainer.position = transContainer.position + moveV * moveCursorFactor;
                    }
    			}
    		}
        }

        lastCursorPos = cursorPos;

        // Joystick follow applies only without free camera, with a living hero that is running and
        // neither stunned nor snared. rubberCameraFactor scales how far ahead of the hero the
        // camera leads.
        if (!freeCamera && InputManager.Controller.Joystick.IsEnabled && hasActiveHero && heroRunning) {
            if (rubberCamera) {
                rubberCameraFactor = 0.5f;
            }
            else {
                rubberCameraFactor = 0.2f;
            }

            if (InputManager.Controller.Joystick.IsUsed) {
                // Leads along the stick direction by camera height × factor; with height 5 and
                // factor 0.2 that is 1 unit ahead.
                SmoothLookAtPoint(Singleton<PlayerManager>.instance.LocalHero.Position + new Vector3(InputManager.Controller.Joystick.MoveDirection.x, 0, InputManager.Controller.Joystick.MoveDirection.y) * trans.localPosition.y * rubberCameraFactor);
            }
            else {
                // With the stick idle, it leans toward the attack target, otherwise toward the
                // move target, by half a unit-direction × height × factor. Within 0.5 units it
                // centers on the hero.
                Vector3 target = Vector3.zero;
                if (Singleton<PlayerManager>.instance.LocalHero.AttackTarget != null) {
                    target = Singleton<PlayerManager>.instance.LocalHero.AttackTarget.Position;
                }
                else {
                    target = Singleton<PlayerManager>.instance.LocalHero.MoveTargetPosition;
                }

                Vector3 diff = target - Singleton<PlayerManager>.instance.LocalHero.Position;
                if (diff.magnitude > 0.5f) {
                    SmoothLookAtPoint(Singleton<PlayerManager>.instance.LocalHero.Position + new Vector3(diff.normalized.x / 2f, 0, diff.normalized.z / 2f) * trans.localPosition.y * rubberCameraFactor);
                }
                else {
                    SmoothLookAtPoint(Singleton<PlayerManager>.instance.LocalHero.Position);
                }
            }
        }

		if(enabledSmoothLookAt) {
            
            // Like the height easing above, a missing loading screen snaps straight to the target.
            if (_GUI._Daikon.Screen.UILoadingScreen.instance != null && _GUI._Daikon.Screen.UILoadingScreen.instance.IsVisible == false)
            {
                // Each frame this closes a fraction deltaTime×speed of the horizontal gap, clamped
                // to 1 so it cannot overshoot; 8 × 0.02 closes 16%. It switches off only on exact
                // x/z equality, which happens when a snap or a full fraction lands on the target.
                Vector3 distance = smoothTargetPoint - transContainer.position;
                if (distance.x == 0 && distance.z == 0)
                    enabledSmoothLookAt = false;

                distance.y = 0;
                if (InputManager.Controller.Joystick.IsEnabled)
                    distance *= Mathf.Clamp01(Time.deltaTime * smoothMoveSpeedOnJoy / ts);
                else
                    distance *= Mathf.Clamp01(Time.deltaTime * smoothMoveSpeed / ts);

                transContainer.position = transContainer.position + distance;
            }
            else
                transContainer.position = smoothTargetPoint;
		}

        // Refreshed at most every 0.2 s (time-scale adjusted). The rect is centered on the
        // container in x and starts at the container's z.
        if (lastBoundingUpdateTime + 0.2f / ts < Time.time)
        {
            boundingRect = new BoundingRect(transContainer.position.x - boundingRectSize.x * 0.5f,
                transContainer.position.z, boundingRectSize.x, boundingRectSize.y);

            lastBoundingUpdateTime = Time.time;
        }

        // Follows centeredEntity only when it is non-null. It runs after the drag and joystick
        // steps, so it overrides their target.
        if (!freeCamera && CharacterCentering) {    
            if (hasActiveHero || (centeredEntity != null && centeredEntity.State != EntityState.Dead))
            {
                if (centeredEntity != null)
                {
                    SmoothLookAtPoint(centeredEntity.Position.Clone());
                }
            }
        }

		// Runs after centering, so a forced transform wins over the centered entity.
		if(forceLookAtTrans) {
			SmoothLookAtPoint( forceLookAtTrans.position );
		}

        //Map limitation
        if (limitCamera){

            float x = transContainer.position.x;
            float z = transContainer.position.z;

            RaycastHit hit;
            // Any collider on limitMovementLayer between the container and the map middle pulls
            // the container onto the hit point in x and z, keeping its height.
            Vector3 dir = MapManager.instance.currentMapMiddle3D - transContainer.position;
            if (Physics.Raycast(transContainer.position, dir.normalized, out hit, Mathf.Infinity, limitMovementLayer.value))
            {
                x = hit.point.x;
                z = hit.point.z;
            }

            if (transContainer.position.z != z || transContainer.position.x != x) {
                transContainer.position = new Vector3(x, transContainer.position.y, z);
            }
        }
	}

	/// <summary>
	/// Returns 0 at full zoom-out and 1 at full zoom-in; wantedPosY 4.175 gives 0.5.
	/// </summary>
	public float GetCurrentZoom(){
        return 1f - (wantedPosY - minDistance) / (maxDistance - minDistance);
	}

	/// <summary>
	/// Inverse of GetCurrentZoom; Mathf.Lerp clamps progress to 0..1. moveF receives the gap, so
	/// Update adds a decaying push beyond it before clamping.
	/// </summary>
	public void SetZoomProgress(float progress) {
        wantedPosY = Mathf.Lerp(maxDistance, minDistance, progress);
        zoomCameraSpeedFactor = Mathf.Sqrt(maxDistance / wantedPosY);
                
        moveF = wantedPosY - trans.localPosition.y;
	}

    /// <summary>
    /// Each unit of zoom moves the target 2 closer, measured from the actual height. From 5, a zoom
    /// of 0.5 gives 4; negative values zoom out.
    /// </summary>
    public void Zoom(float zoom) {

		wantedPosY = Mathf.Min(trans.localPosition.y - zoom * 2, maxDistance);
		wantedPosY = Mathf.Max(wantedPosY, minDistance);
		zoomCameraSpeedFactor = Mathf.Sqrt(maxDistance / wantedPosY);
		
		moveF = wantedPosY - trans.localPosition.y;
    }

	/// <summary>
	/// Moves camera to input point.
	/// </summary>
	/// <param name="point">Point on ground where to move camera.</param>
	public void LookAtPoint(Vector3 point){
		transContainer.position = new Vector3( point.x + lookAtOffset.x, transContainer.position.y, point.z + lookAtOffset.y);
        enabledSmoothLookAt = false;
	}

	/// <summary>
	/// Ground point under the camera, with y fixed at 0.1.
	/// </summary>
	public Vector3 GetCenterPoint()	{
		return new Vector3( transContainer.position.x - lookAtOffset.x, 0.1f, transContainer.position.z - lookAtOffset.y);
	}

	/// <summary>
	/// Keeps the container's current height as the target y, so smoothing is horizontal only.
	/// </summary>
	public void SmoothLookAtPoint(Vector3 point) {
        smoothTargetPoint = point;
		smoothTargetPoint.x += lookAtOffset.x;
        smoothTargetPoint.y = transContainer.position.y;
		smoothTargetPoint.z += lookAtOffset.y;

		enabledSmoothLookAt = true;
	}

	public void SwipeMove(float swipeScale)	{
		smoothTargetPoint = transContainer.position + swiftV * swipeFactor * swipeScale;
		enabledSmoothLookAt = true;
	}

	/// <summary>
	/// Draws this camera's rect in yellow, the rects of entities the quadtree returns for it in
	/// green, and the map bounds in blue.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
        if (QuadTreeSystem.instance != null)
        {
            QuadTreeSystem.instance.DrawBounding(boundingRect, Color.yellow);
            List<Entity> entities = QuadTreeSystem.instance.QuadTree.Query(BoundingRectangle);
            foreach (Entity entity in entities)
            {
                QuadTreeSystem.instance.DrawBounding(entity.BoundingRectangle, Color.green);
            }

            if (MapManager.instance)
            {
                BoundingRect rect = new BoundingRect(MapManager.instance.currentMapLeftBot.x, MapManager.instance.currentMapLeftBot.y, MapManager.instance.currentMapSize.x, MapManager.instance.currentMapSize.y);
                DrawBounding(rect, Color.blue);
            }
        }
	}
	/// <summary>
	/// Treats the rect's Top and Bottom as z, and draws a flat box at the camera's height plus
	/// offset.
	/// </summary>
	public void DrawBounding(BoundingRect rect, Color c, float offset = 0)
	{
		float xPos = (rect.Left + rect.Right) * 0.5f;
		float yPos = transform.position.y + offset;
		float zPos = (rect.Top + rect.Bottom) * 0.5f;
		float width = rect.Width;
		float height = rect.Height;
		
		Gizmos.color = c;
		Gizmos.DrawWireCube(new Vector3(xPos, yPos, zPos), new Vector3(width, 0.01f, height));
	} 

	public BoundingRect BoundingRectangle{
		get {return boundingRect;}
	}

    public bool IsHolding {
        get {
            return isHolding;
        }
    }

    /// <summary>
    /// Set entity to center on
    /// </summary>
    public void SetCenteringOnEntity(IEntityControllable entity, float waitTime = 0) {
        if (waitTime > 0) {
            StartCoroutine(SetCenteringOnEntityCoroutine(entity, waitTime));
        }
        else {

            centeredEntity = entity;
            //Jeżeli PlayerPrefs dla key nie istnieje lub istnieje i jest ustawione na prawde to 0_0
            if (!PlayerPrefs.HasKey("CenteringMode") || (PlayerPrefs.HasKey("CenteringMode") && bool.Parse(PlayerPrefs.GetString("CenteringMode")))) {
                CharacterCentering = !(centeredEntity == null);
            }
        }
    }

    IEnumerator SetCenteringOnEntityCoroutine(IEntityControllable entity, float waitTime) {
        yield return new WaitForSeconds(waitTime);
        SetCenteringOnEntity(entity, 0);
    }

    /// <summary>
    /// Zatrzymuje automatyczne przesuniecie kamery.
    /// </summary>
    public void DisableSmoothLookAt() {
        enabledSmoothLookAt = false;
    }

    /// <summary>
    /// Turning centering on clears freeCamera and starts smooth look-at; turning it off does the
    /// reverse.
    /// </summary>
    public bool CharacterCentering {
        set{
			characterCentering = value;
            freeCamera = !characterCentering;

            enabledSmoothLookAt = characterCentering;
		}
		get{return characterCentering;}
    }

    public bool MoveCamera {
        set {
            moveCamera = value;
        }
        get { return moveCamera; }
    }

    public float MoveSpeedScale {
        set { moveSpeedScale = value; }
        get { return moveSpeedScale; }
    }

	/// <summary>
	/// Like GetCenterPoint, but it keeps the container's own height.
	/// </summary>
	public Vector3 LookingAt{
		get {return new Vector3( transContainer.position.x - lookAtOffset.x, transContainer.position.y, transContainer.position.z - lookAtOffset.y);}
	}

    /// <summary>
    /// Writes the centering field directly, bypassing the CharacterCentering setter, so
    /// enabledSmoothLookAt is left as it was.
    /// </summary>
    public bool SwipeCenteringMode {
        set {
            swipeCenteringMode = value;
            characterCentering = true;
            freeCamera = false;
        }
        get { return swipeCenteringMode; }
    }

	/// <summary>
	/// While true, Update returns before doing anything.
	/// </summary>
	public bool Locked {
		set; get;
	}

    public float WantedContainerPosY {
        set { wantedContainerPosY = value; }
        get { return wantedContainerPosY; }
    }
	public float WantedPosX {
		set { wantedPosX = value; }
		get {return wantedPosX;}
	}
	public float WantedRotXOffset {
		set { wantedRotXOffset = value; }
		get { return wantedRotXOffset; }
	}
	public float WantedRotY {
		set { wantedRotY = value; }
		get {return wantedRotY;}
	}
	public float WantedPosZOffset {
		set { wantedPosZOffset = value; }
		get { return wantedPosZOffset; }
	}

	public bool LimitCamera {
		set {limitCamera = value;}
		get {return limitCamera;}
	}

    /// <summary>
    /// Detaches only the state-change handler; pointer and joystick handlers are detached through
    /// UnregisterEvents.
    /// </summary>
    protected override void OnDestroy()
    {
        if (PersistentSingleton<GameStateManager>.instance != null)
        {
            PersistentSingleton<GameStateManager>.instance.onStateChange -= instance_onStateChange;
        }

        base.OnDestroy();
    }
}
