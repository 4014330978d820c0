/*
 * Base for pooled effects that nest. On Awake each effect finds its nearest IPoolableEffect
 * ancestor and registers with it as a child. Initialize reactivates the children that were active
 * at Awake and initializes them recursively. Only the root stops and clears the particle systems
 * beneath it. Release marks an effect as pooled: children simply deactivate, while the root hands
 * itself to EffectManager, delayed by the longest trail time under it.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;

public class IPoolableEffect : MonoBehaviour {

	protected IPoolableEffect parentPoolableEffect;
	protected List<IPoolableEffect> childs;

    protected ParticleSystem[] particles; // This holds all particles used by this effects and its childs.
    protected float maxTrailTime = -1f; // This holds longest time a trail in this effect and its childs exists

	[HideInInspector]
	internal bool wasActiveOnAwake;

    protected bool isInPool;

    public Transform Transform { get; protected set; }
    public GameObject GameObject { get; protected set; }
    public virtual VFXController VfxController { get { return null; } }

	/// <summary>
	/// -1 means no owner has been set.
	/// </summary>
	[HideInInspector]public int ownerId = -1;

    public void SetOwnerId(int id)
    {
        // The owner id also propagates up through every ancestor, so the root carries the latest
        // owner set anywhere in the tree.
        if (parentPoolableEffect != null)
        {
            parentPoolableEffect.SetOwnerId(id);
        }

        ownerId = id;
    }

    public bool IsInPool { get { return isInPool; } }

    protected virtual void Awake() {
        Transform = transform;
        GameObject = gameObject;

		// Recorded so that Initialize reactivates only children that started out active.
		wasActiveOnAwake = gameObject.activeSelf;

		ScanParent();
    }

	internal void ScanParent()
	{
		var t = Transform.parent;
		while (t != null)
		{
			var parent = t.GetComponent<IPoolableEffect>();
			// The search stops at the nearest ancestor effect, so a child registers with one
			// parent only.
			if (parent != null)
			{
				parentPoolableEffect = parent;
				parent.RegisterChild(this);

				break;
			}
			t = t.parent;
		}
	}

	public void RegisterChild(IPoolableEffect autodestroy)
	{
		if (childs == null)
			childs = new List<IPoolableEffect>();
		childs.Add(autodestroy);
	}

	public virtual void Initialize()
	{
		if (childs != null)
		{
			foreach (var child in childs)
			{
				if (child.wasActiveOnAwake)
				{
					child.GameObject.SetActive(true);
				}

				child.Initialize();
			}
		}

   		// Only the root resets particles; its child search already covers every nested effect.
   		if (parentPoolableEffect == null)
        {
	       ResetParticles();
        }

        isInPool = false;
    }

    public virtual void Release() {
		// A second Release while pooled does nothing.
		if (isInPool) return;

        if(VfxController != null)
        {
            VfxController.Release();
        }
	
        isInPool = true;

		if (parentPoolableEffect != null)
        {
			GameObject.SetActive(false);
		}
		else
		{
			// A negative value means no trail length is known yet, so the scan repeats on release
			// until a trail is found. Example: trails of 0.3 s and 0.8 s delay the return to the
			// pool by 0.8 s.
			if (maxTrailTime < 0f)
			{
				var trailRenderers = Transform.GetComponentsInChildren<TrailRenderer>(true);
				for (int i = 0; i < trailRenderers.Length; i++)
				{
					if (maxTrailTime < trailRenderers[i].time)
					{
						maxTrailTime = trailRenderers[i].time;
					}
				}
			}
			
			if (maxTrailTime < 0f)
			{
                EffectManager.Release(this);
			}
			else
			{
                EffectManager.ReleaseAfterTime(this, maxTrailTime);
			}
		}
    }

    private void ResetParticles()
    {
        if (particles == null)
        {
            // The list is cached on first use and includes inactive children.
            particles = Transform.GetComponentsInChildren<ParticleSystem>(true); // Get all particles in this and child objects.
        }
        foreach(var particle in particles)
        {
            if(particle != null)
            {
                // Passing false limits Stop and Clear to this one system, because each nested
                // system is in the array itself.
                particle.Stop(false);
                particle.Clear(false);
            }
            else Debug.LogError("Particle removed from " + name);
        }
    }
}
