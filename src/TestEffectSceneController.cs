using UnityEngine;

public class TestEffectSceneController : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
		// Removes the frame rate cap so the effect can be measured at full speed.
		Application.targetFrameRate = 100000;
		
		var renderers = GameObject.FindObjectsOfType<Renderer>();
		
		foreach (var renderer in renderers) {
			
			if (renderer.name == "Cube") {
				// Each Cube gets its own material copy so per-object changes do not spread through
				// a shared material.
				renderer.material = (Material)Object.Instantiate(renderer.material);
			}
			
		}
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
