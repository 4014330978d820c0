/*
 * Drives the alpha of every material in mats from one timer, using the RGB of the renderer's main
 * material for each. OnEnable resets the timer and alpha to zero. It then fills mats with the
 * renderer's material instances, so mats must already have one slot per material index to fetch.
 * Update then recomputes alpha every frame in two phases, split at maxValueTime, and writes it to
 * all of them.
 */
using UnityEngine;

public class AlphaFIFOByTime : MonoBehaviour
{

    public Material[] mats;
    public float maxValueTime=1;
    public float maxTime=2;
    float  alp = 1f;
    
    Color col = Color.white;
    
    float timer;
    float lastTransitionTime;

    void OnEnable()
    {
        // This is the length of the second phase: maxTime 2 and maxValueTime 1 give 1 second.
        lastTransitionTime = maxTime - maxValueTime;
        timer = 0;
        alp = 0;
        for (int i = 0; i < mats.Length; i+=1)
        {
            mats[i] = transform.GetComponent<Renderer>().materials[i];
            mats[i].color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, alp);
        }
    }
    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (timer < maxValueTime)
        {
            // Lerp clamps t to [0,1]. With maxValueTime 1 and timer 0.25, t is 0.75 and alp is
            // 0.25, so alpha rises to 1 as timer nears maxValueTime.
            alp = Mathf.Lerp(1, 0, maxValueTime - timer);
        }else if (timer>= maxValueTime)
        {
            // Lerp(0,1,t) equals t. With lastTransitionTime 1 and timer 1.5, alp is 0.5. Alpha
            // falls from 1 to 0 by maxTime and stays 0 once t turns negative.
            alp = Mathf.Lerp(0, 1, lastTransitionTime -(timer - maxValueTime));
            //This is the part responsible for  quick transition - it is lerped based on top time.
        }
        
        for (int i = 0; i < mats.Length; i += 1)
        {
            mats[i].color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, alp);
        }
    }
}
