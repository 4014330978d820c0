/*
 * Scrolls a texture on one of the renderer's materials by adding uvAnimationRate per second into
 * an offset.
 */
using UnityEngine;

public class AnimatedUVs : MonoBehaviour {
	
	public int materialIndex = 0;
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	
	Vector2 uvOffset = Vector2.zero;
	
	void LateUpdate() 
	{
		// The offset grows even while the renderer is disabled.
		uvOffset += ( uvAnimationRate * Time.deltaTime );
		if(renderer.enabled)
		{
            renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
		}
	}
}
