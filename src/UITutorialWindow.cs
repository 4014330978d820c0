/*
 * Holds a tutorial window's widgets. Start records the scrolling label's original Y position and
 * size, which are exposed read-only. While HUD options are shown, that label stops taking input.
 * The static HUD subscriptions made in Start are removed in OnDestroy, so a destroyed window is
 * not called back.
 */
using UnityEngine;
using _GUI._Daikon.HUD;

public class UITutorialWindow : MonoBehaviour {

    public dfLabel textMessage;	
	public dfRichTextLabel textMessageScrollingForSmall;
    public dfButton closeBtn;
    public dfButton dontShowBtn;
    public dfButton okBtn;

    public dfControl Control;

	
	private float textMsgScrollingDefaultPositionY;
	public float TextMsgScrollingDefaultPositionY
	{
		get { return textMsgScrollingDefaultPositionY; }
	}

	private Vector2 textMsgScrollingDefaultSize;
	public Vector2 TextMsgScrollingDefaultSize
	{
		get { return textMsgScrollingDefaultSize; }
	}

    public void Start()
    {
        // Overwrites any Inspector value with the dfControl on this same object.
        Control = gameObject.GetComponent<dfControl>();
        SetDefaultValues();
		HUDOptions.onShow += OnHudOptionsShow;
		HUDOptions.onHide += OnHudOptionsHide;
    }

	public void OnDestroy()
	{
		HUDOptions.onShow -= OnHudOptionsShow;
		HUDOptions.onHide -= OnHudOptionsHide;
	}

	private void OnHudOptionsShow()
	{
		if (textMessageScrollingForSmall != null)
		{
			textMessageScrollingForSmall.IsInteractive = false;
		}
	}

	private void OnHudOptionsHide()
	{
		if (textMessageScrollingForSmall != null)
		{
			textMessageScrollingForSmall.IsInteractive = true;
		}
	}

	/// <summary>
	/// Records nothing when the scrolling label is unset, leaving both defaults at zero.
	/// </summary>
	public void SetDefaultValues()
	{
		if (textMessageScrollingForSmall != null)
		{
			textMsgScrollingDefaultPositionY = textMessageScrollingForSmall.Position.y;
			textMsgScrollingDefaultSize = textMessageScrollingForSmall.Size;
		}

    }
}
