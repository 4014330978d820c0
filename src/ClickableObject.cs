/*
 * Forwards pointer clicks on this object's collider to the onClick and onDoubleClick delegates,
 * after checking the loading screen, pinch gestures and a static block flag. Start finds the
 * renderer that decides visibility, taken from a parent Entity when there is one, and adds a
 * kinematic Rigidbody when needed. Update then keeps the collider enabled only while that renderer
 * is enabled.
 */
using _GUI._Daikon.Screen;
using UnityEngine;
using Assets._Controllable.BasicEntity;

public class ClickableObject : MonoBehaviour
{
    public bool autoenableCollider = true;

    #region fields

    public delegate void OnClick(Vector3 pos);

    public OnClick onClick;
    public OnClick onDoubleClick;

    /// <summary>
    /// Static, so setting BlockAllClicks stops click handling on every ClickableObject at once.
    /// </summary>
    static bool blockAllClicks;

    float lastColideEnableCheck;
    Renderer ownerRenderer;

    Collider colli;
    #endregion

    Entity entityParent;

    void Awake()
    {
        // Both delegates start as the empty NullClick, so they can be invoked before a real
        // handler is assigned.
        onClick = NullClick;
        onDoubleClick = NullClick;
    }

    void OnEnable()
    {
        if (collider != null)
        {
            collider.enabled = true;
        }
    }

    void OnDisable()
    {
        if (collider != null)
        {
            collider.enabled = false;
        }
    }

    void Start()
    {
        entityParent = GetComponent<Entity>();
        if (entityParent == null && transform.parent != null)
            entityParent = transform.parent.GetComponent<Entity>();
        
        UpdateRenderer();

        colli = collider;
        Rigidbody rb = rigidbody;
        // The added Rigidbody is kinematic and ignores gravity, so physics never moves the object.
        // Static objects get no Rigidbody.
        if (rb == null && !(gameObject.isStatic))
        {
            rb = gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
        }
        if (colli)
        {
            colli.isTrigger = false;
        }
    }

    public void UpdateRenderer()
    {
        if (entityParent != null)
            ownerRenderer = entityParent.MainRenderer;
        else
            ownerRenderer = renderer;
    }

    void Update()
    {
        // Runs at most about once per second. For example, with the last check at 5.0, the next
        // check happens on the first frame after 6.0.
        if (autoenableCollider && lastColideEnableCheck + 1 < Time.time && ownerRenderer != null)
        {
            lastColideEnableCheck = Time.time;
            if (colli != null)
            {
                colli.enabled = ownerRenderer.enabled;
            }

        }
    }

    void OnClickUpHitPosition(Vector3 hitPosition)
    {
        if (!UILoadingScreen.instance.IsVisible)
            onClick(hitPosition);
    }


    void OnClickUp()
    {
        RaycastHit hit;
        if (ClickCheck(out hit))
        {
            onClick(hit.point);
        }
    }

    void OnDoubleClickUp()
    {
        RaycastHit hit;
        if (ClickCheck(out hit))
        {
            onDoubleClick(hit.point);
        }
    }

    protected bool ClickCheck(out RaycastHit hit)
    {
        hit = new RaycastHit();
        // Returns false without casting any ray while the loading screen is shown, during a pinch,
        // or while clicks are blocked.
        if (UILoadingScreen.instance.IsVisible || (InputManager.PointerController != null && InputManager.PointerController.IsPinching) || blockAllClicks)
        {
            return false;
        }

        if (onClick == null)
        {
            if (onClick == null)
                Debug.LogWarning("One of the clickable objects has no onClick assigned: " + name + " " + (transform.parent != null ? transform.parent.name : string.Empty));
            return false;
        }

        // The result is true only if every pointer's ray hits this collider within 2000 units, and
        // true when there are no pointers at all. With two touches where one misses, the method
        // returns false. On success, hit holds the hit from the last pointer.
        for (int j = 0; j < InputManager.PointerController.GetAllPointerPositions().Length; ++j)
        {
            var ray = Camera.main.ScreenPointToRay(InputManager.PointerController.GetAllPointerPositions()[j]);
            if (collider.Raycast(ray, out hit, 2000))
                continue;

            return false;

        }

        return true;

    }

    public static void NullClick(Vector3 pos)
    {

    }

    public static bool BlockAllClicks
    {
        get { return blockAllClicks; }
        set { blockAllClicks = value;}
    }
}
