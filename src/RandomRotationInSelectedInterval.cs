/*
 * Replaces the local rotation every frame with random Euler angles within ±amountX, ±amountY and
 * ±amountZ degrees, unrelated to the previous frame.
 */
using UnityEngine;
using System.Collections; // Required for Arrays and other Collections

public class RandomRotationInSelectedInterval : MonoBehaviour {

    public float amountX;
    public float amountY;
    public float amountZ;
	
	void Update () {
        transform.localRotation = Quaternion.Euler(Random.Range(-amountX, amountX), Random.Range(-amountY, amountY), Random.Range(-amountZ, amountZ));
	}
}
