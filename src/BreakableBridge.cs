/*
 * Turns a bridge into a destructible obstacle driven either by a tower or by a set of supports.
 * Hits on the tower feed a health fraction to the bridge's Animator. The first death sets an
 * isDestroyed latch, blocks the A* graph region, kills the remaining supports and drops every
 * targetable entity standing in the region's polygon. When a support caused the collapse, a
 * coroutine chain respawns the supports after 60 seconds, resets the animation and, one second
 * later, reopens the graph and clears the latch. The bridge GameObject and its Animator are found
 * by name when first needed and then cached.
 */
using System.Linq;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Pathfinding;
using UnityEngine;


public class BreakableBridge : MonoBehaviour, ITestable
{
    public AstarPath astar;
    public Assets._Controllable.Tower.Tower tower;
    public BridgeSupport[] supports;

    public string BridgeObjectName;
    private GameObject BridgeObject;
    private Animator bridgeAnimator;

    public GraphUpdateScene updateGraphObject;
    private bool isDestroyed;

    private EntityBoost antyResist;
    private Vector3 fallDownVector = new Vector3(0f,-9f,0f);

    /// <summary>
    /// Subscribes to the tower when one is assigned; supports are watched only when there is no
    /// tower, so with a tower their deaths do not reach this component.
    /// </summary>
    private void Awake()
    {
        if (tower != null)
        {
            tower.onStateChanged += tower_OnEntityStateChange;
            tower.onRecieveHit += tower_onRecieveHit;
        }
        else
        {
           for (int i = 0; i < supports.Length; i++)
            {
                supports[i].onStateChanged += tower_OnEntityStateChange; 
            }
        }
    }

    /// <summary>
    /// Finds and caches the bridge and its Animator on demand, and ignores the hit if either is
    /// missing. Health is the life fraction left after this hit: Life 500, dmg 100 and MaxLife 1000
    /// give 0.4.
    /// </summary>
    void tower_onRecieveHit(IEntityControllable me, float dmg, IAttackerControllable attacker, Skill skill)
    {
        if (bridgeAnimator == null)
        {
            if (BridgeObject == null)
            {
                BridgeObject = GameObject.Find(BridgeObjectName);
            }
            if (BridgeObject != null)
            {
                bridgeAnimator = BridgeObject.GetComponent(typeof(Animator)) as Animator;
                if (bridgeAnimator == null)
                {
                    return;
                }
            }
            else return;
        }
        bridgeAnimator.SetFloat("Health", (me.Life - dmg) / me.MaxLife);
    }

    void Start()
    {
        // An armor boost of -100000 tied to the tower, applied to entities caught on the bridge
        // right before their lethal hit.
        antyResist = new EntityBoost(-100000,false,BoostType.Armor,1,tower);
    }

    void tower_OnEntityStateChange(EntityState before, EntityState after, IEntityControllable entity)
    {
        if (after == EntityState.Dead && !isDestroyed)
        {
            // The latch must be set first: killing the other supports below raises their Dead
            // transitions, which re-enter here and are then ignored.
            isDestroyed = true;
            SetNavmeshWaklable(false);
            if (entity.EntityType == EType.BridgeSupport)
            {
                // Respawn is scheduled only for a support-driven collapse; a tower-driven collapse
                // is not restored by this component.
                StartCoroutine(RespawnCorutine());
                foreach (var support in supports)
                {
                    if (support.Id != entity.Id)
                    {
                        support.Controller.HandleHit(100000, entity.ComputeLastKiller(),null,false);
                    }
                }
            }
            if (BridgeObject == null)
            {
                BridgeObject = GameObject.Find(BridgeObjectName);
            }

            if (BridgeObject != null)
            {
                if (bridgeAnimator == null)
                {
                    bridgeAnimator = BridgeObject.GetComponent(typeof(Animator)) as Animator;
                }
                if (bridgeAnimator != null)
                {
                    bridgeAnimator.SetBool("Destroyed", isDestroyed);
                }
            }
            else
            {
                Assets._Debug.DebugManager.LogError("BridgeObject not found");
            }
            // Entities are picked by the 2D polygon of the graph update object, which is the same
            // area that was just made unwalkable.
            var entites = QTree.QuadTreeFinder.FindInPoly(updateGraphObject.points2D);
            foreach (var e in entites)
            {
                if (e.IsTargetable)
                {
                    e.Controller.HandleEntityBoost(antyResist);
                    e.Controller.HandleHit(1000000,entity.ComputeLastKiller(),null,false);
                    // Moves the entity by (0,-9,0) per second for 1 second, so it ends 9 units
                    // lower.
                    e.gameObject.AddComponent<TimedTransformMove>().Init(fallDownVector, 1);
                }
            }
        }
    }

    private System.Collections.IEnumerator RespawnCorutine()
    {
        yield return new WaitForSeconds(60f);
        foreach (var bridgeSupport in supports)
        {
            // Only the instance that is master of a support's controller respawns that support.
            if (bridgeSupport.Controller.IsEntityMaster)
            {
                bridgeSupport.Controller.Respawn(bridgeSupport.SpawnPoint);
            }
        }
        RestoreBridge();
    }

    private void RestoreBridge()
    {
        if (BridgeObject != null)
        {
            if (bridgeAnimator != null)
            {
                bridgeAnimator.SetBool("Destroyed", false);
            }
            Debug.Log("Restored");
        }
        else
        {
            Assets._Debug.DebugManager.LogError("BridgeObject not found");
        }
        // Walkability and the latch come back one second after the Destroyed flag is cleared, so a
        // new death cannot trigger until then.
        StartCoroutine(SetMesh());
    }

    System.Collections.IEnumerator SetMesh()
    {
        yield return new WaitForSeconds(1);
        isDestroyed = false;
        SetNavmeshWaklable(true);
    }


    /// <summary>
    /// Applies the walkability flag to the A* graph through the scene updater, then makes the
    /// updater's GameObject active only while the area is walkable.
    /// </summary>
    private void SetNavmeshWaklable(bool walkable)
    {
        updateGraphObject.setWalkability = walkable;
        updateGraphObject.Apply(astar);
        updateGraphObject.gameObject.SetActive(walkable);
    }

    public void TestMe()
    {
        foreach (var s in supports)
        {
            if (s == null)
            {
                Debug.LogError("Null support in BreakableBridge",this.transform);
            }
        }
        var sceneObjsManager = FindObjectOfType<StaticObjectsManager>();
        // A # marker in the name is expected when the bridge sits inside a static prefab.
        if (!BridgeObjectName.Contains("#"))
        {
            Debug.LogWarning("BridgeObjectName should contain # if it is part of static prefab, Look at StaticObjectManager",this.transform);
        }
        if (sceneObjsManager.staticObjects != null && sceneObjsManager.staticObjects.Length > 0)
        {
            // Strips every # followed by digits before searching, so "Bridge#2" is looked up as
            // "Bridge".
            if (GameObject.Find(System.Text.RegularExpressions.Regex.Replace(BridgeObjectName, @"#\d+", string.Empty)) == null)
            {
                Debug.LogError("Can't find Bridge.",this.transform);
            }
        }
        else if (sceneObjsManager.prefabsInScenes != null && sceneObjsManager.prefabsInScenes.Length > 0)
        {
            // Passes when any listed prefab name occurs inside BridgeObjectName.
            if (!sceneObjsManager.prefabsInScenes.Any(p => BridgeObjectName.Contains(p)))
            {
                Debug.LogWarning("Won't be able to find Bridge at runtime if it is part of static prefab", this.transform);
            }
        }
        else
        {
            Debug.LogWarning("Won't be able to find Bridge at runtime.",this.transform);
        }
    }
}
