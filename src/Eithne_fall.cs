/*
 * Waits timeToFall seconds, then moves the object along local up at fallSpeed units per second;
 * the negative default sinks it.
 */
using UnityEngine;

public class Eithne_fall : MonoBehaviour
{
    float timer = 0;
    public float timeToFall = 10;
    public float fallSpeed = -1;
   

    void Update()
    {
        timer += Time.deltaTime;
        if (timer > timeToFall)
        {
            transform.Translate(Vector3.up * fallSpeed * Time.deltaTime);
        }
    }
}
