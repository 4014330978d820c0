using System;
using UnityEngine;

[Serializable]
public class GUITutorialSelection
{
	public string hudElementName;
	public float selectionTime;

	[Multiline]
	public string text;
}
