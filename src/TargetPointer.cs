/*
 * Marker that SetTarget places beginOffset above a point. Update then lowers it by dropSpeed each
 * frame until y is -1 or below. Start hides it 1000 units down and registers the static instance.
 */
using UnityEngine;

public class TargetPointer : MonoBehaviour {

    public static TargetPointer instance;

    public float dropSpeed;
    public float beginOffset;
    [HideInInspector]
    public Transform trans;

	void Start () 
    {
        trans = transform;
        trans.Translate(0, -1000, 0);
        instance = this;
	}
	
    void Update () 
    {
        if (trans.position.y > -1)
        {
            trans.Translate(0, -dropSpeed, 0);
        }
	}

    /// <summary>
    /// Needs Start to have run: instance is null before that and after the object is destroyed.
    /// </summary>
    public static void SetTarget(Vector3 pos)
    {
        pos.y += instance.beginOffset;
        instance.trans.position = pos;
    }

    void OnDestroy()
    {
        instance = null;
    }



	
}
