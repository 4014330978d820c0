/*
 * Turns raw touch and mouse input into pointer state and pointer events for the game. External
 * input code calls the three OnPhase methods with pointer IDs, which fill slots in
 * currentPointers, raise the public events and elect a main pointer. When a press or release
 * counts as a click, a ray is cast first against GUI layers and then into the world, and a message
 * is sent to the collider that was picked. OnPointerDown, OnPointerHold and OnPointerUp keep the
 * timestamps and positions that decide when a press becomes a hold. Update samples the main
 * pointer each frame and ends by calling the CalculateScroll hook that subclasses override.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;
using _GUI;

public abstract class PointerController : InputController
{
    #region Pointer

    /// <summary>
    /// Per-pointer state. timeDown is the Time.time of the press, and drag-move events are raised
    /// only for pointers whose isDragging is true.
    /// </summary>
    public class Pointer
    {
        public bool isDragging;
        public float timeDown;
    }

    /// <summary>
    /// Indexed directly by pointer ID, so IDs must lie in 0..63 or the array access throws. A null
    /// slot means that ID is not pressed.
    /// </summary>
    public Pointer[] currentPointers = new Pointer[64]; 

    #endregion

    #region Props and Vars

    public PointerJoystick joystick;

    /// <summary>
    /// minHoldTime and minMoveHoldTime are in seconds. minMoveHoldDistance is in pixels scaled by
    /// moveHoldScreenRatio, and minSqrMoveHold is compared against a squared pixel distance.
    /// </summary>
    public float minHoldTime, minMoveHoldTime, minMoveHoldDistance, minSqrMoveHold;
    protected Vector3 mainPointerPos;
    protected Vector2 mainPointerScreenPos;
    /// <summary>
    /// Screen-space change of the main pointer since the last Update, multiplied by Time.deltaTime
    /// in Update.
    /// </summary>
    protected Vector3 mainPointerMoveVector;
    protected bool isHolding = false, isPinching = false;
    protected float scroll = 0;
    protected int mainPointerId;

    /// <summary>
    /// -1 means no finger is in that pinch slot. Update clears isPinching once both slots are -1.
    /// </summary>
    protected int pinchPointer1Id = -1, pinchPointer2Id = -1;
    protected float pinchStartTime = 0;
    
    /// <summary>
    /// Set when the click raycast already ran on press, so the release of that press does not
    /// raycast a second time. The flag is shared by all pointers, and each new press resets it.
    /// </summary>
    private bool wasOnClickUpRaycastOnPress = false;
    protected float doubleClickTime = 0.2f;
    protected float lastClickDown = 0;
    protected Vector3 lastClickDownPos;    // where player touched screen
    protected Vector3 lastClickDownWorldPos; // what player touched in game
    protected Vector3 lastClickDownCamPos;   // camera pos during last touch
    protected float lastClickUp = 0;
    /// <summary>
    /// Computed in Start as Screen.height / 1536. On a 768-pixel-tall screen it is 0.5, so a
    /// minMoveHoldDistance of 40 becomes 20 pixels.
    /// </summary>
    protected float moveHoldScreenRatio;

    protected bool inputKeyEscape;

    /// <summary>
    /// Each event receives the pointer ID and its screen position.
    /// </summary>
    public event Action<int, Vector2> eventPointerUp;
    public event Action<int, Vector2> eventPointerDown;
    public event Action<int, Vector2> eventPointerHold;
    public event Action<int, Vector2> eventPointerDragStart;
    public event Action<int, Vector2> eventPointerDragMove;
    public event Action<int, Vector2> eventPointerDragStop;
    public event Action<int, Vector2> eventMainPointerUp;
    #endregion

    #region Getters

    public override IJoystick Joystick
    {
        get { return joystick; }
    }

    public bool IsPinching
    {
        get { return isPinching; }
    }

    public bool IsHolding
    {
        get { return isHolding; }
    }

    public Vector2 MainPointerMoveVector
    {
        get { return mainPointerMoveVector; }
    }

    public float Scroll
    {
        get { return scroll; }
    }

    public int MainPointerId
    {
        get { return mainPointerId; }
    }

    public float LastClickUp
    {
        get { return lastClickUp; }
    }

    public float LastClickDown
    {
        get { return lastClickDown; }
    }

    public Vector3 LastClickDownPos
    {
        get { return lastClickDownPos; }
    }

    public Vector3 LastClickDownWorldPos
    {
        get { return lastClickDownWorldPos; }
    }

    public Vector3 LastClickDownCamPos
    {
        get { return lastClickDownCamPos; }
    }

    #endregion

    #region Unity's Methods

    protected override void Start()
    {
        base.Start();
        
        this.mainPointerPos = Vector3.zero;
        this.mainPointerMoveVector = Vector3.zero;
        this.mainPointerScreenPos = Vector2.zero;
        
        this.moveHoldScreenRatio = Screen.height / 1536f;
    }

    #endregion

    #region Phases

    /// <summary>
    /// Acts only when the slot is empty, so a repeated begin for the same ID neither raises
    /// eventPointerDown again nor resets timeDown.
    /// </summary>
    public void OnPhaseBegan(int pointerID, Vector2 position)
    {
        wasOnClickUpRaycastOnPress = false;
        if (this.currentPointers[pointerID] == null)
        {
            if (eventPointerDown != null)
                eventPointerDown(pointerID, position);

            this.currentPointers[pointerID] = new Pointer();
            this.currentPointers[pointerID].timeDown = Time.time;

            // The click raycast runs at press time only while the camera is centred on the
            // character and no targeted skill is waiting for a target. In every other case it is
            // left for the release.
            if (CameraController.instance != null && Singleton<InputManager>.instance != null &&
                CameraController.instance.CharacterCentering && InputManager.Controller.CurrentTargetSkill == null)
            {
                wasOnClickUpRaycastOnPress = true;
                this.OnClickUpRaycast(position);
            }
        }
    }

    /// <summary>
    /// Raises only the drag-move event. Moves of untracked or non-dragging pointers are ignored.
    /// </summary>
    public void OnPhaseMoved(int pointerID, Vector2 position)
    {
        Pointer p = this.currentPointers[pointerID];
        if (p != null && p.isDragging)
        {
            if (eventPointerDragMove != null)
                eventPointerDragMove(pointerID, position);
        }
    }

    /// <summary>
    /// The order of steps matters here: the click raycast, then clearing the pinch IDs, then the up
    /// and drag-stop events, then freeing the slot, and finally choosing a new main pointer from
    /// the slots that remain.
    /// </summary>
    public void OnPhaseEnded(int pointerID, Vector2 position)
    {
        if (!isPinching)
        {
            // Used for not picking up object after map rotation
            if (!isHolding || (Input.touchCount > 1 && pointerID != mainPointerId)) //if mobile Input.touchCount>1 and this is multiTaping by action button (not emulation)
            {
                if (!wasOnClickUpRaycastOnPress)
                    OnClickUpRaycast(position);
            }
        }

        if (this.pinchPointer1Id == pointerID)
        {
            this.pinchPointer1Id = -1;
        }
        if (this.pinchPointer2Id == pointerID)
        {
            this.pinchPointer2Id = -1;
        }
        
        if (this.currentPointers[pointerID] != null)
        {
            if (eventPointerUp != null)
                eventPointerUp(pointerID, position);

            // Drag-stop is raised for every released tracked pointer, whether or not it was
            // dragging.
            if (eventPointerDragStop != null)
                eventPointerDragStop(pointerID, position);   
            
            this.currentPointers[pointerID] = null;
        }
        bool wasMainPointer = pointerID == mainPointerId;
        if (wasMainPointer)
        {
            // The lowest occupied slot becomes the main pointer, or 0 if none is left. With
            // pointers 0 and 2 down, releasing 0 makes 2 the main pointer.
            mainPointerId = 0;
            for (int i = 0; i < this.currentPointers.Length; ++i)
            {
                if (this.currentPointers[i] != null)
                {
                    mainPointerId = i;
                    break;
                }
            }
        }
        
        // This runs only when the main pointer was released. If a live touch has the new main ID,
        // hold timing restarts from that finger's position through OnPointerDown.
        for(int i = 0; i < Input.touches.Length; i++)
        {
            if(wasMainPointer && Input.touches[i].fingerId == mainPointerId)
            {
                Vector2 pos = Input.touches[i].position;
                
                if (eventMainPointerUp != null)
                    eventMainPointerUp(pointerID, position);
                
                this.OnPointerDown(pos);
            }
        }
    }

    #endregion
    
    #region Events

    /// <summary>
    /// C# events can only be invoked by the class that declares them, so these helpers let
    /// subclasses raise them. eventPointerHold and eventPointerDragStart are raised only through
    /// these helpers.
    /// </summary>
    protected virtual void RaiseEventPointerUp(int pointerID, Vector2 position)
    {
        if (eventPointerUp != null)
            eventPointerUp(pointerID, position);
    }

    protected virtual void RaiseEventPointerDown(int pointerID, Vector2 position)
    {
        if (eventPointerDown != null)
            eventPointerDown(pointerID, position);
    }

    protected virtual void RaiseEventPointerHold(int pointerID, Vector2 position)
    {
        if (eventPointerHold != null)
            eventPointerHold(pointerID, position);
    }

    protected virtual void RaiseEventPointerDragStart(int pointerID, Vector2 position)
    {
        if (eventPointerDragStart != null)
            eventPointerDragStart(pointerID, position);
    }
    #endregion


    #region PointerActions

    /// <summary>
    /// Returns early when either manager is missing. A ray from the GUI camera that hits a GUI
    /// layer consumes the click and nothing else happens. Otherwise a sphere cast of radius 0.5 and
    /// length 1000 from the game camera picks one hit, which receives OnClickUpHitPosition with the
    /// hit point if it belongs to an entity, or OnClickUp if it does not.
    /// </summary>
    private void OnClickUpRaycast(Vector2 position)
    {
        if (PersistentSingleton<GUIManager>.instance == null || Singleton<CameraController>.instance == null)
            return;

        Ray ray;
        RaycastHit hit;

        int get = 1 << LayerMask.NameToLayer("GUI") | 1 << LayerMask.NameToLayer("GUI Common") | 1 << LayerMask.NameToLayer("GUI Game");
        // The complement of these layers, so the sphere cast hits every layer except the ones
        // listed.
        int dontGet = ~(1 << LayerMask.NameToLayer("Skill") | 1 << LayerMask.NameToLayer("Obstacles") |
                        1 << LayerMask.NameToLayer("CameraMovementLimit") | 1 << LayerMask.NameToLayer("CameraCollider") |
                        1 << LayerMask.NameToLayer("SkillsCollider") | 1 << LayerMask.NameToLayer("Minimap") | 
                        1 << LayerMask.NameToLayer("GUI") | 1 << LayerMask.NameToLayer("GUI Common") | 1 << LayerMask.NameToLayer("GUI Game"));

        ray = PersistentSingleton<GUIManager>.instance.guiCamera.ScreenPointToRay(position);

        if (!Physics.Raycast(ray, out hit, Mathf.Infinity, get))
        {
            ray = Singleton<CameraController>.instance.cam.ScreenPointToRay(position);
            RaycastHit[] rayHits = Physics.SphereCastAll(ray, 0.5f, 1000, dontGet);
            int bestRayHitId = -1;
            float bestRayDistToRay = Mathf.Infinity;
            Entity bestEntity = null;

            // Hits are ranked by squared distance from the ray axis, and entities win over plain
            // colliders. For hits of [wall 0.1, enemy 0.3, ground 0.05]: the wall is picked while
            // the best distance stays infinite, the enemy replaces it and sets the best to 0.3,
            // and the ground is skipped because an entity is already chosen.
            for (int i = 0; i < rayHits.Length; ++i)
            {
                float distToRay = SqrDistanceToLine(ray, rayHits[i].point);

                if (distToRay < bestRayDistToRay)
                {
                    Entity ent = FindEntityInParent(rayHits[i].transform);
                    if (ent == null && bestEntity != null)
                        continue;

                    if (IsAcceptableEntityToHit(ent) == false)
                        continue;

                    // Only an entity hit tightens the best distance. Until an entity is found,
                    // each later acceptable hit replaces the current choice.
                    if (ent != null)
                        bestRayDistToRay = distToRay;

                    bestRayHitId = i;
                    bestEntity = ent;
                }
                
            }

            if (bestRayHitId >= 0)
            {
                if (bestEntity != null)
                    rayHits[bestRayHitId].collider.SendMessage("OnClickUpHitPosition", rayHits[bestRayHitId].point, SendMessageOptions.DontRequireReceiver);
                else
                    rayHits[bestRayHitId].collider.SendMessage("OnClickUp", SendMessageOptions.DontRequireReceiver);                  
            }
        }
       

    }

    /// <summary>
    /// Squared perpendicular distance from the point to the ray's infinite line. It relies on Ray
    /// keeping its direction normalized. With direction (0,0,1), origin zero and point (3,4,10),
    /// the cross product is (-4,3,0), giving 25, which is 5 squared.
    /// </summary>
    public static float SqrDistanceToLine(Ray ray, Vector3 point)
    {
        return Vector3.Cross(ray.direction, point - ray.origin).sqrMagnitude;
    }

    /// <summary>
    /// A null entity or a missing local hero is always accepted. Enemies are accepted in every
    /// case. Allies, including the hero itself, are accepted only while the pending skill is
    /// TargetAny or TargetSupport.
    /// </summary>
    private bool IsAcceptableEntityToHit(Entity e)
    {
        IHeroControllable hero = PlayerManager.instance.LocalHero;
        if (e == null || hero == null)
            return true;

        Skill skill = InputManager.Controller.CurrentTargetSkill;
        if (skill != null)
        {
            if (skill.Type != SkillType.TargetSupport && hero.EntityTeam != e.EntityTeam)
                return true;
            else if (skill.Type == SkillType.TargetAny)
                return true;
            else if (skill.Type == SkillType.TargetSupport && hero.EntityTeam == e.EntityTeam)
                return true;
        }
        if (hero.EntityTeam != e.EntityTeam)
            return true;

        return false;
    }

    /// <summary>
    /// Walks up from the hit transform and returns the nearest Entity on it or on an ancestor, or
    /// null if it reaches the root without finding one.
    /// </summary>
    private Entity FindEntityInParent(Transform trans)
    {
        Entity ent = null;
        while(trans != null)
        {
            if ((ent = trans.GetComponent<Entity>()) != null)
                return ent;

            trans = trans.parent;
        }

        return null;
    }

    protected void OnPointerUp(Vector2 position)
    {
        // The huge value keeps the time test in OnPointerHold false until the next OnPointerDown
        // resets it.
        lastClickDown = 10000000;
        lastClickUp = Time.time;
        isHolding = false;
    }

    /// <summary>
    /// Records where and when the press happened, so that OnPointerHold can later measure the time
    /// held and the distance moved.
    /// </summary>
    protected void OnPointerDown(Vector2 position)
    {
        lastClickDown = Time.time;
        lastClickDownPos = position;
        lastClickDownPos.z = 0;

        if (UnityEngine.Camera.main == null)
            return;
        
        RaycastHit hit;
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(position);

        // If the ray misses, hit keeps its default value, so the stored world position becomes
        // Vector3.zero.
        Physics.Raycast(ray, out hit);
        lastClickDownWorldPos = hit.point;

        // The camera position is updated only when the camera container exists. Otherwise the
        // previous value is kept.
        if (CameraController.instance != null && CameraController.instance.transContainer != null)
            lastClickDownCamPos = CameraController.instance.transContainer.position;
    }

    /// <summary>
    /// Once isHolding is true it stays true until OnPointerUp. For example, with minHoldTime 0.5
    /// and a press at t=2, the pointer counts as holding from about t=2.5 onward.
    /// </summary>
    protected void OnPointerHold(Vector2 position)
    {
        if (!isHolding)
        {
            // This test uses mainPointerPos, sampled in Update, while the fallback below uses the
            // position passed in.
            this.isHolding = (lastClickDown + minHoldTime < Time.time || Vector3.Distance(lastClickDownPos, mainPointerPos) > minMoveHoldDistance * moveHoldScreenRatio);
            if (!isHolding && lastClickDown + minMoveHoldTime < Time.time)
            {
                Vector3 newPos = position;
                newPos.z = 0;
                isHolding = (lastClickDownPos - newPos).sqrMagnitude > minSqrMoveHold;
            }
        }
    }
    #endregion

    protected override void Update()
    {
        base.Update();
        #region Input
        // While the GUI is not ready or the bug-report screen is visible, nothing is sampled, so
        // the pointer state and scroll keep their previous values.
        if (PersistentSingleton<GUIManager>.instance == null || PersistentSingleton<GUIManager>.instance.CommonLayout == null ||
            _GUI._Daikon.Screen.UIReportBugScreen.instance.IsVisible)
            return;

        if (this.pinchPointer1Id == -1 && this.pinchPointer2Id == -1)
        {
            this.isPinching = false;
        }

        if (Input.touchCount > 0)
        {
            // The first touch is treated as the main pointer for movement, and the old z is kept.
            Vector3 newPos = new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, this.mainPointerPos.z);
            this.mainPointerMoveVector = newPos - this.mainPointerPos;
            this.mainPointerPos = newPos;
        }
        else
        {
            this.mainPointerMoveVector = Input.mousePosition - this.mainPointerPos;
            this.mainPointerPos = Input.mousePosition;
        }
        
        // Flips y to a top-left origin: on a 1080-pixel screen, y=80 becomes 1000.
        this.mainPointerScreenPos = new Vector2(mainPointerPos.x, Screen.height - mainPointerPos.y);

        // A 10-pixel move in a 0.02-second frame is stored as a length of 0.2.
        this.mainPointerMoveVector *= Time.deltaTime;

        this.inputKeyEscape = Input.GetKey(KeyCode.Escape);

        this.CalculateScroll();

        #endregion
    }

    /// <summary>
    /// Returns an array containing all current active pointers (fingers).
    /// NOTE: currently implemented to return mouse position if no pointers available
    /// </summary>
    public Vector2[] GetAllPointerPositions()
    {
        if(Input.touchCount == 0)
            return new [] { (Vector2)Input.mousePosition };

        var all = new Vector2[Input.touchCount];
        for (int i = 0; i < Input.touchCount; i++)
        {
            // Positions are in Input.GetTouch order, not by finger ID.
            all[i] = Input.GetTouch(i).position;
        }

        return all;
    }

    /// <summary>
    /// Hook run at the end of each Update that passes the GUI check. Subclasses set scroll here.
    /// </summary>
    public virtual void CalculateScroll()
    {
    }
}
