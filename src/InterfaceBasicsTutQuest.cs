/*
 * Walks the player through HUD elements. It centres the camera on the local hero and disables
 * input. Then, for each selection in order, it shows the selection's text, finds a HUD element
 * whose name contains the configured name and pulses its scale. After waiting selectionTime it
 * moves to the next selection. Input is re-enabled and the quest completes after the last
 * selection.
 */
using UnityEngine;
using System.Collections;
using _GUI._Daikon.HUD;
using Assets._Manager;

public class InterfaceBasicsTutQuest : Quest
{
	public GUITutorialSelection[] selections;

	public override event System.Action<Quest> onQuestComplete;
	#region implemented abstract members of Quest
		
	public override QuestType QuestType
	{
		get
		{
			return QuestType.InterfaceBasicsTut;
		}
	}

	protected override void OnStartQuest ()
	{
		StartCoroutine(ShowTutorial());
	}

	IEnumerator ShowTutorial()
    {
        Singleton<CameraController>.instance.SmoothLookAtPoint(PlayerManager.instance.LocalHero.Position);
        Singleton<InputManager>.instance.enabled = false;
		yield return new WaitForSeconds(1f);
		// HUD elements are collected once, after the one-second delay, so elements created later
		// are never found.
		HUDElement[] hudElements = (HUDElement[]) FindObjectsOfType(typeof(HUDElement));
		foreach(var selection in selections)
		{
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(selection.selectionTime,selection.text);
			HUDElement elementToSelect = null;
			for(int i = 0;i < hudElements.Length;i++)
            {
                // This is a substring match; when several elements match, the last one in the
                // array is used.
                if (hudElements[i].name.Contains(selection.hudElementName))
				    elementToSelect = hudElements[i];
			}

			if(elementToSelect == null)
				Debug.LogError("Not found "+selection.hudElementName);
			else
				for(int i=0;i<20;i++)
				{
					yield return new WaitForSeconds(0.1f);
					// Twenty steps of 0.1 s alternate adding +0.5 and -0.5 on each axis, so the
					// element ends at its starting scale after about 2 s.
					elementToSelect.transform.localScale += i%2 == 0?new Vector3(0.5f,0.5f,0.5f):new Vector3(-0.5f,-0.5f,-0.5f);
				}
			// Each selection therefore takes roughly 2 s of pulsing plus selectionTime, longer
			// than its message is shown.
			yield return new WaitForSeconds(selection.selectionTime);
		}
        Singleton<InputManager>.instance.enabled = true;
		CompleteQuest();
	}
	#endregion
}
