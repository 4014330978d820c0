using System;
using System.Collections;
using UnityEngine;

// This is a dumb class that doesn't really do much - only useful for Quest-Chains, where
// multiple Quests need to be completed before a certain action can be triggered.
public class Quest : MonoBehaviour
{
	public virtual event Action<Quest> onQuestComplete;

	public virtual QuestType QuestType { get { return QuestType.NONE; } }

	public bool IsQuestCompleted { get; private set; }

	public float startTime = 0f; // start the quest on this time. For faster completion of tutorial testing.
	public Quest[] requiredQuests;

	/// <summary>
	/// Without prerequisites the quest starts now; otherwise it starts once every required quest
	/// has completed.
	/// </summary>
	public void StartupQuest()
	{
		if(requiredQuests == null || requiredQuests.Length == 0)
		{
			StartCoroutine(StartQuest());
			return;
		}
		else
		{
			foreach(var q in requiredQuests)
			{
				q.onQuestComplete += OnReqQuestComplete;
			}
		}

	}

	// Use this method from subclasses to complete quest. This base handles the event and destroys this object 
	public void CompleteQuest()
	{
		IsQuestCompleted = true;
		if(onQuestComplete != null)
		{
			onQuestComplete(this);
		}
		// Destroys only this component, not its GameObject.
		Destroy(this);
	}

	public void OnReqQuestComplete(Quest q)
	{
		foreach(var r in requiredQuests)
		{
			// Null entries count as done; a quest destroyed by CompleteQuest compares equal to
			// null in Unity.
			if(r != null && !r.IsQuestCompleted)
				return;
		}

		StartCoroutine(StartQuest());
	}

	IEnumerator StartQuest()
	{
		yield return new WaitForSeconds(startTime);
		OnStartQuest();
	}

	// Override this method to implement code that starts the quest
	protected virtual void OnStartQuest() { }

}
