/*
 * Loops a flash effect over every object tagged soldierWH, driving each soldier's helmet and body
 * material _Progress value in a staggered wave. OnEnable collects the soldiers and resets them to
 * 1. Update advances a clock and turns the flash on once it passes hitTime. After restartTime it
 * starts the whole cycle again. Each soldier must have group1K/helmet and group1K/body children
 * with a SkinnedMeshRenderer.
 */
using UnityEngine;

public class DrakkarLightEffect : MonoBehaviour {
	public float clock;
	public float hitTime;
	public float delayTime = 0.1f;
	public float flashTime = 0.5f;
	public float progressVal;
	public GameObject flashEffect;
	public Transform[] Soldiers;
	private GameObject[] soldiersArray;
	private float restartTime;
	private bool flashReady;

	// Use this for initialization
	void OnEnable () {
		clock = 0;
		progressVal = 1;
		int i = 0;
		flashReady = true;
		flashEffect.SetActive(false);
		// Soldiers are gathered only on enable; objects tagged later are not included until the
		// next enable.
		soldiersArray = GameObject.FindGameObjectsWithTag("soldierWH");
		Soldiers = new Transform[soldiersArray.Length];
		foreach (GameObject go in soldiersArray)	
		{
			Soldiers[i] = go.transform;
			i++;
		}
		for (int j = 0; j < Soldiers.Length; j++) {
			Soldiers [j].Find("group1K/helmet").GetComponent<SkinnedMeshRenderer>().material.SetFloat("_Progress", progressVal);
			Soldiers [j].Find ("group1K/body").GetComponent<SkinnedMeshRenderer> ().material.SetFloat ("_Progress", progressVal);
		}
		// The cycle covers the last soldier's delay plus the flash: hitTime 1, flashTime 0.5,
		// delayTime 0.1 and 5 soldiers give 1 + 0.5 + 0.5 + 0.3 = 2.3 seconds.
		restartTime = hitTime + flashTime + delayTime * Soldiers.Length + 0.3f;
	}
	
	// Update is called once per frame
	void Update () {
		clock += Time.deltaTime;
		if (clock > restartTime) {
			clock = 0;
			flashEffect.SetActive (false);
			flashReady = true;
		}
		if (clock > hitTime) {
			if (flashReady == true) {
				flashEffect.SetActive (true);
				flashReady = false;
			}
			
			for (int i = 0; i < Soldiers.Length; i++) {
				if(clock > hitTime + delayTime * i) {
					// When soldier i's turn starts, t equals delayTime*i + flashTime, so progress
					// drops to 1 - t, clamped by Lerp to 0..1. It then climbs back to 1 as elapsed
					// time catches up. For example, delayTime 0.1, flashTime 0.5 and i = 2 give
					// 0.3 at the start and 1 after 0.7 seconds.
					progressVal = Mathf.Lerp (1, 0, delayTime * i + flashTime - (clock - (hitTime + delayTime * i)));
					Soldiers [i].Find("group1K/helmet").GetComponent<SkinnedMeshRenderer>().material.SetFloat("_Progress", progressVal);
					Soldiers [i].Find ("group1K/body").GetComponent<SkinnedMeshRenderer> ().material.SetFloat ("_Progress", progressVal);
				}
			}
		}
	}
}
