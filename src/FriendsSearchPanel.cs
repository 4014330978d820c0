using UnityEngine;

/// <summary>
/// Attached to the search panel object; both Unity hooks are empty.
/// </summary>
public class FriendsSearchPanel : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
