/*
 * Repeatedly instantiates spawned1 at this position, each time after turning the object to a
 * random yaw about local Y. The first spawn comes on the first frame with a positive deltaTime
 * after enable, because nextSpawn starts at 0.
 */
using UnityEngine;

public class InstantiateRandomTimeAndRotOnOneAxis : MonoBehaviour
{
    public Transform spawned1;
    public float minTime;
    public float maxTime;

    float timer;
    float nextSpawn;
    void OnEnable()
    {
        timer = 0;
        nextSpawn = 0;
    }

	void Update () 
    {
        timer += Time.deltaTime;
        if (timer>nextSpawn)
        {
            // The integer overload gives a whole-degree yaw from -360 to 359.
            transform.localEulerAngles = new Vector3(0, UnityEngine.Random.Range(-360, 360), 0);
            Instantiate(spawned1, transform.position, transform.rotation);
            // Later waits are drawn between minTime and maxTime.
            nextSpawn = UnityEngine.Random.Range(minTime,maxTime);
            timer = 0;
        }
	}
}
