/*
 * Randomises a spawned lightning piece once in Awake. It draws a cross-section scale, a length
 * along local Z and a yaw, each from its inspector range. A random sign flips both the X and Y
 * scale.
 */
using UnityEngine;
using System.Collections; // Required for Arrays and other Collections

public class Filippas_spawned_lightning_script : MonoBehaviour {
    float lightningYrot;
    float test;
    float size = 1;
    float xsize = 1;
    int mirror = 1;

    public float sizeMin = 7.5f;
    public float sizeMax = 12;
    public float xsizeMin = 9;
    public float xsizeMax = 16;
    public float rotMin = -25;
    public float rotMax = 25;



    void Awake()
    {
        test = UnityEngine.Random.Range(-1f, 1f);
        // A draw below zero keeps mirror at 1, and zero or above sets it to -1.
        if (test<0)
        {
            mirror = 1;
        }
        else
        {
            mirror = -1;
        }
        
        xsize = Random.Range(xsizeMin,xsizeMax);
        size = Random.Range(sizeMin, sizeMax);
        lightningYrot = Random.Range(rotMin, rotMax);

        // Negating both X and Y amounts to a half-turn about local Z. For example, xsize 10 with
        // mirror -1 gives (-10, -10, size).
        this.transform.localScale = new Vector3(xsize*mirror,xsize*mirror,size);
        this.transform.Rotate(Vector3.up * lightningYrot);
    }
}
