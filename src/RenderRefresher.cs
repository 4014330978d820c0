/*
 * Create spawns a temporary object. Once waitRefreshTime seconds have passed since its Start, it
 * turns every enabled Renderer off and on again within one frame and then destroys itself.
 */
using UnityEngine;

public class RenderRefresher : MonoBehaviour
{
	public float waitRefreshTime;

	private float startTime;

	private void Start()
	{
		startTime = Time.time;
	}

	private void Update()
	{
		if (Time.time > startTime + waitRefreshTime)
		{
			Renderer[] renderers = FindObjectsOfType(typeof(Renderer)) as Renderer[];
			for (int i = 0; i < renderers.Length; i++)
			{
				// Only enabled renderers are toggled, so disabled ones stay disabled.
				if (renderers[i].enabled)
				{
					renderers[i].enabled = false;
					renderers[i].enabled = true;
				}
			}
			waitRefreshTime *= 2f;
			Destroy(gameObject);
		}
	}

	public static void Create(float waitRefreshTime)
	{
		GameObject go = new GameObject("RenderRefresh");
		RenderRefresher comp = go.AddComponent<RenderRefresher>();
		comp.waitRefreshTime = waitRefreshTime;
	}
}
