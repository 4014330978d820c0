/*
 * After timeTo seconds, disables the Axis_rotation component on the same object, once; clock is
 * never reset.
 */
using UnityEngine;

public class Disable_component : MonoBehaviour 
{
    bool waschecked;
    float clock;
    public float timeTo = 2;

    void Update()
    {
        clock += Time.deltaTime;
        if (clock > timeTo && !waschecked)
        {
            GetComponent<Axis_rotation>().enabled = false;
            waschecked = true;
        }
    }
}
