using UnityEngine;


// Script attached to GAMEOBJECTS to check for visibility
public class RenderChecker : MonoBehaviour
{
	#region non-public
	//
	// Rendering management
	//
	public delegate void OnVisibleChange(GameObject go, bool isVisible); 
	/// <summary>
	/// Raised by Unity's visibility callbacks. A renderer on this object is needed for them to
	/// fire.
	/// </summary>
	public event OnVisibleChange onVisibleChange;
		
	/// <summary>
	/// Unity calls this when no camera sees the renderer any longer.
	/// </summary>
	void OnBecameInvisible() {
        
        if ( onVisibleChange != null )
		    onVisibleChange( gameObject, false );
	}
	
	void OnBecameVisible() {

        if ( onVisibleChange != null )
		    onVisibleChange(gameObject, true);
	}

	#endregion
}
