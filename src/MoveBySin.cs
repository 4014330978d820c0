/*
 * Bobs the object on local Y along a sine wave around posoffset with amplitude amount, keeping X
 * and Z at axis_x and axis_z.
 */
using UnityEngine;

public class MoveBySin : MonoBehaviour {
    public float axis_x;
    public float axis_z;
    public float posoffset = 0;
    public float timeoffset = 0;
    public float amount = 1f;
    public float timemulti = 1f;

    void Update()
    {
        transform.localPosition = new Vector3(axis_x, Mathf.Sin(Time.time * timemulti+timeoffset) * amount + posoffset, axis_z);
    }
}
