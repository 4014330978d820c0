/*
 * Shakes the object by placing it each frame at a fresh random local position within jit*_size of
 * the base point posX, posY, posZ. Awake applies the same placement before the first frame.
 */
using UnityEngine;

public class Jitter : MonoBehaviour 
{
	public float		posX;
	public float		posY;
	public float		posZ;
	public float		jitX_size;
	public float		jitY_size;
	public float		jitZ_size;
	
	
	void Awake()
	{
		transform.localPosition = new Vector3(posX + UnityEngine.Random.Range(-jitX_size, jitX_size),
		                                      posY + UnityEngine.Random.Range(-jitY_size, jitY_size),
		                                      posZ + UnityEngine.Random.Range(-jitZ_size, jitZ_size));
	}
	
	void Update () 
	{
		// Positions do not build up: with posX 0 and jitX_size 0.1, X always lies in [-0.1, 0.1].
		transform.localPosition = new Vector3(posX + UnityEngine.Random.Range(-jitX_size, jitX_size),
		                                      posY + UnityEngine.Random.Range(-jitY_size, jitY_size),
		                                      posZ + UnityEngine.Random.Range(-jitZ_size, jitZ_size));
	}
}
