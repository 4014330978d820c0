/*
 * After timeInSeconds seconds, loads the scene whose build index follows the current one, using a
 * coroutine started in Start.
 */
using System.Collections;
using UnityEngine;

public class LoadNextSceneInTime : MonoBehaviour
{
	public float timeInSeconds;

	private void Start()
	{
		StartCoroutine(LoadScene_Coroutine());
	}

	private IEnumerator LoadScene_Coroutine()
	{
		yield return new WaitForSeconds(timeInSeconds);
		Application.LoadLevel(Application.loadedLevel + 1);
	}
}
