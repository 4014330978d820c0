/*
 * On Awake, logs a start message and then calls SharedAndroidAssets.CopyFilesFromOBBDirectory.
 */
using UnityEngine;

public class StartGameDebugLog : MonoBehaviour
{
	private void Awake()
	{
		Debug.Log("Game Start!");
		SharedAndroidAssets.CopyFilesFromOBBDirectory();
	}
}
