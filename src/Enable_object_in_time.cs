/*
 * Keeps one or two objects hidden, then activates them together timeToActive seconds after this
 * component is enabled. OnEnable hides them and restarts the clock on every activation, and
 * Changed limits the reveal to once per activation. prefab2 may be absent, and every use of it
 * checks for that.
 */
using UnityEngine;

public class Enable_object_in_time : MonoBehaviour 
{

    float clock;
    bool Changed = false;
    public UnityEngine.Transform prefab1;
    public UnityEngine.Transform prefab2;
    public float timeToActive = 1;
	
	void Awake()
	{
        if(prefab1)
		    prefab1.gameObject.SetActive(false);
        else
            Debug.LogError("Null prefab1 in " + name);

        if (prefab2)
            prefab2.gameObject.SetActive(false);
	}

    void Update()
    {
        clock += Time.deltaTime;
        if (clock > timeToActive && !Changed)
        {
            
            prefab1.gameObject.SetActive(true);
            if (prefab2)
                prefab2.gameObject.SetActive(true);
            Changed = true;
        }

    }

    void OnEnable()
    {
        prefab1.gameObject.SetActive(false);
        if (prefab2)
            prefab2.gameObject.SetActive(false);
        Changed = false;
        clock = 0;
    }
}
