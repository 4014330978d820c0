using UnityEngine;
using System.Collections.Generic; // Allows for the use of Generic Lists

/// <summary>
/// Start and Update are empty, so this component has no behaviour.
/// </summary>
public class ChainLightning_random : MonoBehaviour 
{

	void Start () 
	{
	}

	void Update () 
	{
	}
}
