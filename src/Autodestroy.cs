/*
 * Times an object's life from each enable and releases it once liveTime seconds have passed.
 * Release returns it through the pooling base class, or, with pooling disabled, deactivates or
 * destroys it. Handlers of onBeforeAutoDestroy may postpone this, for example by calling Reset.
 * Every Release clears both events.
 */
using UnityEngine;
using System;



public class Autodestroy : IPoolableEffect {
	public float liveTime;
	float startTime;
    public bool disablePooling;
    /// <summary>
    /// force to deactivate instead of destroying object
    /// </summary>
    [HideInInspector]
    public bool dontDestroy;

    public event Action<GameObject> onBeforeAutoDestroy;
    public event Action<GameObject, Autodestroy> onAutoDestroy;

    protected override void Awake()
    {
        if (!disablePooling)
        {
            base.Awake();
        }
    }
	void OnEnable(){
		startTime = Time.time;
	}

	void Update () {
		if(liveTime + startTime < Time.time){
            if (onBeforeAutoDestroy != null)
            {

                onBeforeAutoDestroy(gameObject);
                // Checked again because an onBeforeAutoDestroy handler may have called Reset,
                // which moves startTime to now and delays release by a full liveTime.
                if (liveTime + startTime < Time.time)
                { 
                    Release(); 
                }
            } else 
            {
                Release();
            }
		}
	}

	public void Reset(){
		startTime = Time.time;
	}

    public override void Release()
    {
        if (disablePooling)
        {
            if (dontDestroy)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else {
            base.Release();
        }
        if(onAutoDestroy != null)
        {
            onAutoDestroy(gameObject, this);
            onAutoDestroy = null;
        }
        onBeforeAutoDestroy = null;
    }
}
