/*
 * Deactivates its own GameObject during Awake, after briefly forcing it active.
 */
using UnityEngine;

public class DisableNow : MonoBehaviour 
{
	void Awake()
	{
        gameObject.SetActive(true);
		gameObject.SetActive(false);
	}
}
