/*
 * At random intervals between minTime and maxTime seconds, gives the first blendShapeCount blend
 * shapes random weights. OnEnable caches the renderer and restarts the countdown that Update
 * relies on.
 */
using UnityEngine;

public class BlendshapeChangeInTime : MonoBehaviour {
    SkinnedMeshRenderer thisRend;
	void OnEnable () {
        thisRend = transform.GetComponent<SkinnedMeshRenderer>();
        clock = 0;
        timeTo = Random.Range(minTime, maxTime);
    }

    float clock;
    public int blendShapeCount = 1;
    public float minTime = 1;
    public float maxTime = 1;
    public float timeTo = 1;

    void Update()
    {
        clock += Time.deltaTime;
        if (timeTo < clock)
        {
            for (int i = 0; i < blendShapeCount; i++)
            {
                // The integer overload of Random.Range excludes its upper bound, so weights are
                // whole numbers from 0 to 99.
                thisRend.SetBlendShapeWeight(i, Random.Range(0, 100));
            }
            clock = 0;
            timeTo = Random.Range(minTime, maxTime);
        }
    }
}
