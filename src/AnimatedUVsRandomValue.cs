/*
 * Scrolls a texture at a per-second rate that is drawn anew, within ±X and ±Y, each time the
 * object is enabled.
 */
using UnityEngine;

public class AnimatedUVsRandomValue : MonoBehaviour {
	public int materialIndex = 0;
	public float X = 0;
	public float Y = 0;
	Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	
	Vector2 uvOffset = Vector2.zero;

    void OnEnable()
    {
        // With X 2 and Y 0, the rate lies in [-2, 2] horizontally and is 0 vertically. uvOffset is
        // not reset here, so scrolling continues from its last offset.
        uvAnimationRate = new Vector2(Random.Range(-X, X), Random.Range(-Y, Y));
    }
	
	void LateUpdate() 
	{
		uvOffset += ( uvAnimationRate * Time.deltaTime );
		if(renderer.enabled)
		{
			renderer.materials[materialIndex].SetTextureOffset (textureName, uvOffset );
		}
	}
}
