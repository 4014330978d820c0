/*
 * Drives one collapsing platform through the Active, AboutToFall, Falling and Rising states. The
 * state lives in a network data bundle keyed by platformId. Only the game master writes it through
 * State, and OnPlatformStateChange runs on every client to copy it into currentState, swap
 * shaders, toggle linked objects and update A* graph nodes. Update then animates from currentState
 * each frame, shaking, sinking or un-dissolving the platform, and when a rise completes it asks
 * State to go back to Active. Start must run before any state change arrives, since it records the
 * rest positions and subscribes to the bundle.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Pathfinding;
using Assets._Network.Codes;
using Assets.Game.Maps.InhibitorExtras;

public class MinesPlatform : MonoBehaviour
{
	/// <summary>
	/// Stored in the bundle as its int value, so the member order is part of the synchronized data;
	/// the default 0 is Active.
	/// </summary>
	public enum PlatformState
	{
		Active,
		Falling,
		Rising,
		AboutToFall
	}
	
    /// <summary>
    /// Distance in world units that the platform and the extra transform sink by the end of a fall.
    /// </summary>
    private const float endOffset = 50;
    /// <summary>
    /// Scales both speeds into dropProgress per second: with fallingSpeed 1 a full fall takes 1 /
    /// (1 × 0.02) = 50 seconds, and with risingSpeed 10 a full rise takes 5 seconds.
    /// </summary>
    private const float fallFactor = 0.02f;

    public float fallingSpeed = 1f;
    public float risingSpeed = 10f;

    public int platformId = -1;

    [HideInInspector]
    public Transform trans;

    public GameObject goToDisableOnFalling;
    public GameObject goToEnableOnAboutToFall;
	public GameObject goToEnableOnRaise;
	public GameObject goToEnableOnActive;
    public Transform additionalTransformToFall;

    [HideInInspector]
    public int[] navmeshNodes;
    public BridgeAnimations bridgeAnim;

    IDataBundle data;

    Vector3 startPos;
    Vector3 endPos;

    /// <summary>
    /// Runs from 0 (in place) to 1 (fully sunk or dissolved); falling counts it up and rising
    /// counts it down.
    /// </summary>
    float dropProgress;

    List<Vector2> poly;

    /// <summary>
    /// Every collider on this object and its children, gathered once in Start; IsPointOverPlatform
    /// and HasCollider test membership against it.
    /// </summary>
    List<Collider> myColliders;

	/// <summary>
	/// Local mirror of the last state received from the bundle; Update reads this instead of the
	/// bundle.
	/// </summary>
	PlatformState currentState;

    Vector3 additionalStartPos;
    Vector3 additionalEndPos;

    Shader basicShader;
    Shader fallingShader;
    Material mat;

    void Start()
    {
        trans = transform;
        startPos = trans.position;
        endPos = startPos;
        endPos.y -= endOffset;

        if (additionalTransformToFall)
        {
            additionalStartPos = additionalTransformToFall.position;
            additionalEndPos = additionalStartPos;
            additionalEndPos.y -= endOffset;
        }

        myColliders = new List<Collider>(GetComponentsInChildren<Collider>());

        data = BundleManager.NewBundle(platformId);
        data.addOnChangeEvent(BundleProperty.PlatformState, OnPlatformStateChange);

        // The dissolve material is prepared only when no BridgeAnimations drives the visuals, so
        // otherwise mat and fallingShader stay null and the material code below is skipped by its
        // null checks.
        if (bridgeAnim == null)
        {
            Renderer rendr = renderer;
            if (rendr == null)
                rendr = GetComponentInChildren<Renderer>();
            mat = rendr.material;
            basicShader = mat.shader;
            fallingShader = Shader.Find("Galmetec/Dissolve/EnvDiffBump");
        }
    }

    void Update()
    {
		if(currentState == PlatformState.Active)
		{
			return;
		}
		if(currentState == PlatformState.AboutToFall)
		{
            // Shake: the fractional part of time × 10, minus 0.5, sweeps from −0.5 to 0.5 ten
            // times a second, so the target jitters up to ±0.085 units on each axis (±0.25 for the
            // extra transform), and the per-frame Lerp smooths it.
            float time = Time.time * 10;
            if (bridgeAnim == null)
			    trans.position = Vector3.Lerp(trans.position, startPos + Vector3.one * ((time - Mathf.Floor(time) - 0.5f) * 0.17f), 0.17f);

            if (additionalTransformToFall != null)
                additionalTransformToFall.position = Vector3.Lerp(additionalTransformToFall.position, additionalStartPos + Vector3.one * ((time - Mathf.Floor(time) - 0.5f) * 0.5f), 0.5f);
		}
		else if(currentState == PlatformState.Falling)
		{
			float increment = Time.deltaTime * fallingSpeed * fallFactor;
			dropProgress += increment;
			if(dropProgress > 1)
			{
				dropProgress = 1;
                if (mat != null)
                    mat.SetFloat("_Progress", 1);
            }

            // The Lerp factor (dropProgress × 10)^6 × 0.000001 equals dropProgress^6, so the sink
            // starts slowly and accelerates: at dropProgress 0.5 the platform has moved only about
            // 1.6% of the 50 units, and at 1 all of it.
            if (bridgeAnim == null)
			    trans.position = Vector3.Lerp(startPos, endPos, Mathf.Pow(dropProgress * 10, 6) * 0.000001f);

            if (additionalTransformToFall != null)
                additionalTransformToFall.position = Vector3.Lerp(additionalStartPos, additionalEndPos, Mathf.Pow(dropProgress * 10, 6) * 0.000001f);
        }
		else
		{
			// Rising moves no transforms, because OnPlatformStateChange already snapped them back;
			// it only counts the dissolve progress down to 0.
			float increment = Time.deltaTime * risingSpeed * fallFactor;
			dropProgress -= increment;
			if(dropProgress < 0)
			{
				dropProgress = 0;
				// The setter writes only on the game master, so other clients stay in Rising at
				// progress 0 until the master's Active arrives through the bundle.
				State = PlatformState.Active;
			}
			
			if(mat != null)
				mat.SetFloat("_Progress", dropProgress);
		}
    }

    public bool IsPointOverPlatform(Vector3 pos)
    {
        // Casts straight down against the Obstacles layer only. The point counts as over this
        // platform only when the first obstacle hit is one of its colliders; the result is false
        // when nothing is hit.
        LayerMask layerMask = 1 << LayerMask.NameToLayer("Obstacles");
        RaycastHit hitInfo;

        if (Physics.Raycast(new Ray(pos, Vector3.down), out hitInfo, Mathf.Infinity, layerMask))
        {
            return myColliders.Contains(hitInfo.collider);
        }
        
        return false;
    }

    public bool HasCollider(Collider col)
    {
        return myColliders.Contains(col);
    }

    [SerializeField]
    public PlatformState State
    {
        // Reads the shared bundle value, falling back to 0 (Active) when it is unset.
        get { return (PlatformState)data.getInt(BundleProperty.PlatformState, 0); }
        set
        {
            if (NetworkManager.IsGameMaster)
                data.setInt(BundleProperty.PlatformState, (int)value);
        }
    }

    private void OnPlatformStateChange(BundleProperty key, object value, Type type)
    {
        PlatformState state = (PlatformState)(int)value;
		if(state == PlatformState.Falling && currentState != PlatformState.AboutToFall)
		{
			Debug.LogWarning(name + " Falling without about to fall, previous state is " + currentState);
		}
		
		// Leaving Active swaps in the dissolve shader. Rising starts at progress 1 (fully
		// dissolved) because Update counts it down, and the other states start at 0.
		if(currentState == PlatformState.Active && state != PlatformState.Active)
        {
            if (fallingShader != null)
            {
                mat.shader = fallingShader;
                if (state == PlatformState.Rising)
                    mat.SetFloat("_Progress", 1);
                else
                    mat.SetFloat("_Progress", 0);
            }
        }
        if (currentState != PlatformState.Active && state == PlatformState.Active)
        {
            if (basicShader != null)
                mat.shader = basicShader;
        }

		currentState = state;
	
        // Hides the objects tied to the previous state once the new state is a different one.
        if (state != PlatformState.AboutToFall && goToEnableOnAboutToFall != null && goToEnableOnAboutToFall.activeSelf)
			goToEnableOnAboutToFall.SetActive(false);

		if (state != PlatformState.Rising && goToEnableOnRaise != null && goToEnableOnRaise.activeSelf)
			goToEnableOnRaise.SetActive(false);
		
		// A fall restarts progress and makes the platform's nav nodes unwalkable at the same
		// moment its linked object is hidden.
		if(state == PlatformState.Falling)
		{
			dropProgress = 0;
			
			if(goToDisableOnFalling != null)
			    goToDisableOnFalling.SetActive(false);
			SetWalkable(false);
            
            if (bridgeAnim != null)
                bridgeAnim.SetActiveLev(BridgeAnimations.AnimState.Fall);
		}
		else if(state == PlatformState.Rising)
		{
			dropProgress = 1;
			
			if (goToEnableOnRaise != null)
				goToEnableOnRaise.SetActive(true);

			if (goToEnableOnActive != null)
				goToEnableOnActive.SetActive(false);

			// Snaps everything back to the rest positions so the rise starts where Active sits,
			// since Update moves nothing while rising.
			trans.position = startPos;
			if (additionalTransformToFall != null)
				additionalTransformToFall.position = additionalStartPos;
		}
		else if(state == PlatformState.Active)
		{
			trans.position = startPos;
			
			if(goToDisableOnFalling != null)
			    goToDisableOnFalling.SetActive(true);
			SetWalkable(true);

            if (bridgeAnim != null)
                bridgeAnim.SetActiveLev(BridgeAnimations.AnimState.Active);

			if (goToEnableOnActive != null)
				goToEnableOnActive.SetActive(true);
		}
		else
		{
            // AboutToFall only retags the nav nodes and leaves them walkable until the actual
            // fall.
            SetDisableForBots();
            if (goToEnableOnAboutToFall != null)
				goToEnableOnAboutToFall.SetActive(true);

            if (bridgeAnim != null)
                bridgeAnim.SetActiveLev(BridgeAnimations.AnimState.AboutToFall);
        }
    }

    public void SetWalkable(bool waklable)
    {
        // Restoring walkability also rewrites the tag with the unset setTag value, replacing the
        // tag 1 written by SetDisableForBots. Making nodes unwalkable leaves the tag as it is.
        if (waklable)
        {
            AstarPath.active.UpdateGraphs(new GraphUpdateObject
            {
                NodesToUpdate = navmeshNodes,
                setWalkability = waklable,
                modifyWalkability = true,
                modifyTag = true,
            });
        }
        else
        {
            AstarPath.active.UpdateGraphs(new GraphUpdateObject
            {
                NodesToUpdate = navmeshNodes,
                setWalkability = waklable,
                modifyWalkability = true,
            });
        }
            
    }

    public void SetDisableForBots() //for case if bot go play and state always has state falling
    {
        // Tags the platform's nav nodes with tag 1 without touching walkability, so paths that
        // filter by tag can avoid the platform while it is about to fall.
        AstarPath.active.UpdateGraphs(new GraphUpdateObject
        {
            NodesToUpdate = navmeshNodes,
            setTag = 1,
            modifyTag = true,
        });
    }

    /// <summary>
    /// Editor aid: marks the linked object with a 0.3-unit wire sphere while this platform is
    /// selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (goToDisableOnFalling != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(goToDisableOnFalling.transform.position, 0.3f);
        }
    }
}
