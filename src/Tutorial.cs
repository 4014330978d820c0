/*
 * Base for tutorial steps. A step shows popup messages, can nearly freeze game time, can restrict
 * GUI input, and can overlay drawings for the step. When one instance shows a message, it
 * force-finishes the previous instance held in the static lastPopupTutorial. Closing the popup
 * restores the time scale and records the don't-show-again choice. Finishing raises
 * onTutorialFinish once, and that also fades and destroys any drawings added through AddDrawnings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets._Manager;
using LinqTools;
using _GUI._Daikon;
using _GUI._Daikon.HUD;
using _GUI._Daikon.Layout;
using _GUI._Daikon.Popup;
using Assets.game;

/// <summary>
/// Receives the finishing tutorial and the don't-show-again flag taken from the popup close.
/// </summary>
public delegate void OnTutorialFinish(Tutorial tut,bool dontShowAgain);

public class Tutorial
{
	public TutorialMessageType messageType;
	public bool forceClickBlock = false;
	public bool hideBlock = false;
	bool dontShowAgain = false;
	public bool allowSlowAction = true;
	bool isTutorialFinished;
	/// <summary>
	/// Shared by all tutorials; each show method sets it and hide or close clears it, so a new
	/// popup can finish the previous owner.
	/// </summary>
	protected static Tutorial lastPopupTutorial;
	public event OnTutorialFinish onTutorialFinish;
	List<dfControl> drawnings = new List<dfControl>();

	public virtual bool Init()
	{
		return false;
	}

	protected virtual void ShowMessagePos(string message, Vector2 position)
	{
		// Force-finishing the earlier owner hides its popup, destroys its drawings and raises its
		// finish event before this popup opens.
		if (lastPopupTutorial != null && lastPopupTutorial != this)
		{
			lastPopupTutorial.ForceFinish();
		}
		if (TutorialManager.IsTutorialModeOn && allowSlowAction)
			{
				SlowAction();
			}
		// The position argument is not passed on; this overload always shows a medium one-button
		// popup with time 0 and a final argument of true.
		UITutorialPopup.instance.ShowPopupProportional(message, DialogSize.Medium, OnTutMsgClose, DialogType.OneOkButton,
		                                               0f, true);
		lastPopupTutorial = this;
	}

	

	protected virtual void ShowMessageProportional(string message, Vector2 position, DialogSize size, float msgTime = 0f)
	{
		if (lastPopupTutorial != null && lastPopupTutorial != this)
		{
			lastPopupTutorial.ForceFinish();
		}
		if (TutorialManager.IsTutorialModeOn && allowSlowAction)
		{
			SlowAction();
		}
		if (messageType != TutorialMessageType.Auto)
			dfInputManager.AllowedForEventControls.Clear();
		UITutorialPopup.instance.ShowPopupProportional(message, position, size, OnTutMsgClose, MsgDialogType, msgTime, IsSetFullScreenCollider);
		lastPopupTutorial = this;
	}

	protected virtual void ShowMessageProportional(string message, DialogSize size, float msgTime = 0f)
	{
		if (lastPopupTutorial != null && lastPopupTutorial != this)
		{
			lastPopupTutorial.ForceFinish();
		}
		if (TutorialManager.IsTutorialModeOn && allowSlowAction)
		{
			SlowAction();
		}
		if (messageType != TutorialMessageType.Auto)
			dfInputManager.AllowedForEventControls.Clear();
		UITutorialPopup.instance.ShowPopupProportional(message, size, OnTutMsgClose, MsgDialogType, msgTime, IsSetFullScreenCollider);
		lastPopupTutorial = this;
	}
	protected void ShowTexturedShadow(Texture textureToSet)
	{
		UITutorialDialog.instance.TextreSprite.Texture = textureToSet;
		UITutorialDialog.instance.SetVisibleFullScreenTexSprite(true);
	}
	protected void HideTexturedShadow()
	{
		UITutorialDialog.instance.SetVisibleFullScreenTexSprite(false);
	}

	bool IsSetFullScreenCollider
	{
		// Example: an Auto message with forceClickBlock false gives false, while any non-Auto type
		// gives true unless hideBlock is set.
		get { return (messageType != TutorialMessageType.Auto || forceClickBlock) && !hideBlock; }
	}

	DialogType MsgDialogType
	{
		get 
		{
			switch (messageType)
			{
				case TutorialMessageType.Auto:
					return DialogType.NoneButtons;
				case TutorialMessageType.HideNPermHide:
					return DialogType.BothButtons;
				case TutorialMessageType.PermHide:
					return DialogType.OneOkButton;
				default:
					return DialogType.NoneButtons;
			}
		}
	}

	protected virtual void HidePopup()
	{
		// Restores time only under the same condition that slowed it, so each slow-down is paired
		// with a restore.
		if (TutorialManager.IsTutorialModeOn && allowSlowAction)
		{
			UnSlowAction();
		}
		UITutorialPopup.instance.HidePopup();
		lastPopupTutorial = null;
	}

	protected virtual void OnTutMsgClose(bool dontShowAgain)
	{
		if (TutorialManager.IsTutorialModeOn && allowSlowAction)
		{
			UnSlowAction();
		}
		this.dontShowAgain = dontShowAgain;
		lastPopupTutorial = null;
		PostOnTutMsgClose(dontShowAgain);
	}

	protected virtual void PostOnTutMsgClose(bool dontShowAgain)
	{
	}

	protected void SlowAction()
	{
		// A tiny scale rather than 0 keeps time moving: one second of game time takes 10,000 real
		// seconds.
		Time.timeScale = 0.0001f;
	}

	protected void UnSlowAction()
	{
		Time.timeScale = 1;
	}

	protected IHeroControllable LocalHero {
		get { return PlayerManager.instance.LocalHero; }
	}

	protected virtual void OnTutorialFinish()
	{
		// This guard makes the base finish logic raise the event at most once per instance, even
		// if ForceFinish and a normal finish both run.
		if (isTutorialFinished)
			return;

		if (onTutorialFinish != null)
		{
			onTutorialFinish(this, dontShowAgain);
		}
		else
		{
			// With no subscriber, it logs an error but still marks the tutorial finished.
			Debug.LogError("Null onTutorialFinish in " + GetType());
		}
		isTutorialFinished = true;
	}

	public bool IsTutorialFinished
	{
		get
		{
			return isTutorialFinished;
		}
	}

	protected static void EnableGUIControls()
	{
		dfInputManager.AllowedForEventControls.Clear();
	}

	/// <summary>
	/// Drawings are destroyed before the finish event, so any fade that RemoveDrawnings starts
	/// finds an empty list and ends at once.
	/// </summary>
	public void ForceFinish()
	{
		HidePopup();
		DestroyDrawnings();
		OnTutorialFinish();
	}

	protected void AddDrawnings(TutorialSteps.TutorialStepEnum step)
	{
		// Every step entry with this name is added, but a null StepControl stops the remaining
		// entries.
		foreach (TutorialStep ts in Singleton<TutorialManager>.instance.TutorialSteps.Steps.Where(a=>a.StepName == step))
		{
			dfControl prefab = ts.StepControl;
			if (prefab == null)
			{
				Debug.LogWarning("Tutorial drawnings == null");
				return;
			}
			// The referenced control is used directly, with no copy instantiated, and it is
			// destroyed when the drawings are cleared.
			dfControl cont = prefab;
			this.drawnings.Add(cont);
			cont.gameObject.SetActive(true);
			if (ts.StepPosition == TutorialSteps.TutorialStepPosition.AboveTutorial)
			{
				UITutorialDialog.instance.DrawningsParentAbove.AddControl(cont);
			}
			else
			{
				UITutorialDialog.instance.DrawningsParentUnder.AddControl(cont);
			}
			cont.RelativePosition = Vector2.zero;
			// Places the control at its new parent's origin and sizes it to fill that parent.
			cont.Size = cont.Parent.Size;
			this.onTutorialFinish += RemoveDrawnings;
			GameManager.instance.onGameQuit += OnGameQuit;

			if (ts.TutorialWindow != null && ts.TutorialWindow.textMessageScrollingForSmall != null)
			{
				ts.TutorialWindow.SetDefaultValues();
				UITutorialDialog.instance.AdjustLabelSizeAndPosition(ts.TutorialWindow,DialogSize.Small,DialogType.NoneButtons);

				// The message label and permanent controls are allowed only when the
				// allowed-controls list is already non-empty.
				if (dfInputManager.AllowedForEventControls.Count > 0)
				{
					UITutorialDialog.AddAllowedControl(ts.TutorialWindow.textMessageScrollingForSmall);
					UITutorialDialog.AddPermanentControls();
				}
			}
		}
	}

	void OnGameQuit()
	{
		DestroyDrawnings();
	}

	protected void RemoveDrawnings(Tutorial tut, bool dontShowAgain)
	{
		// Unsubscribes first, then runs the fade on GameManager because this class is not a
		// MonoBehaviour and cannot start coroutines itself.
		this.onTutorialFinish -= RemoveDrawnings;
		GameManager.instance.StartCoroutine(TweenOpacity());
	}

	protected IEnumerator TweenOpacity()
	{
		// Opacity drops 0.0666 per frame, checked against the first control; from 1, the check
		// sees a value at or below 0 after 16 frames.
		while (drawnings.Count > 0 && drawnings[0].Opacity > 0)
		{
			foreach (dfControl cont in drawnings)
			{
				cont.Opacity -= 0.0666f;
			}
			yield return null;
		}
		DestroyDrawnings();
	}

	void DestroyDrawnings()
	{
		if (drawnings!=null)
		{
			foreach (dfControl cont in drawnings)
			{
				if (cont != null)
				{
					Object.Destroy(cont.gameObject);
				}
			}
			drawnings.Clear();
		}
	}
}
