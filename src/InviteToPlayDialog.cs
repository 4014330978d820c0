using UnityEngine;

/// <summary>
/// Attached to the invite dialog object; both Unity hooks are empty.
/// </summary>
public class InviteToPlayDialog : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
