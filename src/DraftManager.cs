/*
 * Holds an inspector-assigned array of typed, named drafts; GetDrafts returns that same array
 * reference.
 */
using System;
using UnityEngine;

[Serializable]
public class Draft
{
	public DraftType draftType;
	public string draftName;
}

public class DraftManager : Singleton<DraftManager>
{
	public Draft[] drafts;
	
	public Draft[] GetDrafts()
	{
		return drafts;
	}
}
