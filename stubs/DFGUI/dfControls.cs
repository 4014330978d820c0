// Stand-in for the Daikon Forge GUI library's controls (labels, buttons, sprites, panels, checkbox,
// progress bar, slider, textbox, tabstrip, rich text label); the library is not served by any
// registry. No renderer: each control holds its text, sprite or texture and value, and raises its
// events when they change.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dfLabel : dfControl
{
	[SerializeField] protected string text = "";
	[SerializeField] protected string localizationKey;
	[SerializeField] protected dfFontBase font;
	[SerializeField] protected dfAtlas atlas;
	[SerializeField] protected Color32 bottomColor = new Color32(255, 255, 255, 255);
	[SerializeField] protected bool showGradient;
	[SerializeField] protected float textScale = 1f;

	public string Text
	{
		get { return text; }
		set
		{
			value = value ?? "";
			if (value == text)
				return;
			text = value;
			Invalidate();
		}
	}

	/// <summary>The key of the label's text in the language data; setting it shows the translation.</summary>
	public string LocalizationKey
	{
		get { return localizationKey; }
		set
		{
			localizationKey = value;
			Localize();
		}
	}

	protected internal override void Localize()
	{
		if (!string.IsNullOrEmpty(localizationKey))
		{
			var value = dfLanguageManager.GetValue(localizationKey);
			Text = string.IsNullOrEmpty(value) ? localizationKey : value;
		}
		base.Localize();
	}

	/// <summary>The language manager of the label's GUI.</summary>
	public dfLanguageManager languageManager
	{
		get
		{
			var manager = GetManager();
			var found = manager != null ? manager.GetComponent<dfLanguageManager>() : null;
			return found != null ? found : FindObjectOfType<dfLanguageManager>();
		}
	}

	public dfFontBase Font
	{
		get { return font; }
		set { font = value; Invalidate(); }
	}

	public dfAtlas Atlas
	{
		get { return atlas; }
		set { atlas = value; Invalidate(); }
	}

	public Color32 BottomColor
	{
		get { return bottomColor; }
		set { bottomColor = value; Invalidate(); }
	}

	public bool ShowGradient
	{
		get { return showGradient; }
		set { showGradient = value; Invalidate(); }
	}

	public float TextScale
	{
		get { return textScale; }
		set { textScale = Mathf.Max(0f, value); Invalidate(); }
	}
}

/// <summary>The base of the controls drawn with a background sprite that changes with their state.</summary>
public class dfInteractiveBase : dfControl
{
	[SerializeField] protected string backgroundSprite;
	[SerializeField] protected string hoverSprite;
	[SerializeField] protected string focusSprite;

	public dfInteractiveBase()
	{
		autoFocus = true;
	}

	public string BackgroundSprite
	{
		get { return backgroundSprite; }
		set { backgroundSprite = value; Invalidate(); }
	}

	public string HoverSprite
	{
		get { return hoverSprite; }
		set { hoverSprite = value; Invalidate(); }
	}

	public string FocusSprite
	{
		get { return focusSprite; }
		set { focusSprite = value; Invalidate(); }
	}
}

public class dfButton : dfInteractiveBase
{
	public enum ButtonState
	{
		Default,
		Focus,
		Hover,
		Pressed,
		Disabled,
		Normal = Default
	}

	[SerializeField] protected string text = "";
	[SerializeField] protected string pressedSprite;
	[SerializeField] protected ButtonState state;

	/// <summary>Raised with the button after its Click handlers.</summary>
	public event Action<dfButton> onClick;

	public string Text
	{
		get { return text; }
		set { text = value ?? ""; Invalidate(); }
	}

	public string PressedSprite
	{
		get { return pressedSprite; }
		set { pressedSprite = value; Invalidate(); }
	}

	public ButtonState State
	{
		get { return state; }
		set { state = value; Invalidate(); }
	}

	/// <summary>The state a button rests in: focused, or default.</summary>
	private ButtonState RestState
	{
		get { return !IsEnabled ? ButtonState.Disabled : HasFocus ? ButtonState.Focus : ButtonState.Default; }
	}

	protected internal override void OnClick(dfMouseEventArgs args)
	{
		if (onClick != null)
			onClick(this);
		base.OnClick(args);
	}

	protected internal override void OnMouseEnter(dfMouseEventArgs args)
	{
		if (state != ButtonState.Pressed && IsEnabled)
			State = ButtonState.Hover;
		base.OnMouseEnter(args);
	}

	protected internal override void OnMouseLeave(dfMouseEventArgs args)
	{
		State = RestState;
		base.OnMouseLeave(args);
	}

	protected internal override void OnMouseDown(dfMouseEventArgs args)
	{
		if (IsEnabled && args.Source == this)
			State = ButtonState.Pressed;
		base.OnMouseDown(args);
	}

	protected internal override void OnMouseUp(dfMouseEventArgs args)
	{
		if (args.Source == this)
			State = ContainsMouse && IsEnabled ? ButtonState.Hover : RestState;
		base.OnMouseUp(args);
	}

	protected internal override void OnGotFocus(dfFocusEventArgs args)
	{
		if (state != ButtonState.Pressed)
			State = ButtonState.Focus;
		base.OnGotFocus(args);
	}

	protected internal override void OnLostFocus(dfFocusEventArgs args)
	{
		State = RestState;
		base.OnLostFocus(args);
	}

	protected internal override void OnIsEnabledChanged()
	{
		State = RestState;
		base.OnIsEnabledChanged();
	}
}

public class dfSprite : dfControl
{
	[SerializeField] protected string spriteName;
	[SerializeField] protected dfSpriteFlip flip;

	public string SpriteName
	{
		get { return spriteName; }
		set { spriteName = value; Invalidate(); }
	}

	public dfSpriteFlip Flip
	{
		get { return flip; }
		set { flip = value; Invalidate(); }
	}
}

public class dfSlicedSprite : dfSprite
{
}

public class dfTiledSprite : dfSprite
{
}

public class dfRadialSprite : dfSprite
{
	[SerializeField] protected float fillAmount = 1f;

	/// <summary>The filled part of the sprite, 0 to 1.</summary>
	public float FillAmount
	{
		get { return fillAmount; }
		set { fillAmount = Mathf.Clamp01(value); Invalidate(); }
	}
}

public class dfTextureSprite : dfControl
{
	[SerializeField] protected Texture texture;
	[SerializeField] protected Material material;

	public Texture Texture
	{
		get { return texture; }
		set { texture = value; Invalidate(); }
	}

	/// <summary>The material the texture is drawn with; null for the GUI's default one.</summary>
	public Material Material
	{
		get { return material; }
		set { material = value; Invalidate(); }
	}

	/// <summary>The material in use: the control's own one, holding the texture, when it has one.</summary>
	public Material RenderMaterial
	{
		get
		{
			if (material != null && texture != null)
				material.mainTexture = texture;
			return material;
		}
	}
}

public class dfPanel : dfControl
{
	[SerializeField] protected string backgroundSprite;

	public string BackgroundSprite
	{
		get { return backgroundSprite; }
		set { backgroundSprite = value; Invalidate(); }
	}
}

public class dfCheckbox : dfControl
{
	[SerializeField] protected bool isChecked;

	public event PropertyChangedEventHandler<bool> CheckChanged;

	public dfCheckbox()
	{
		autoFocus = true;
	}

	public bool IsChecked
	{
		get { return isChecked; }
		set
		{
			if (value == isChecked)
				return;
			isChecked = value;
			Invalidate();
			RaiseChanged(CheckChanged, "OnCheckChanged", value);
		}
	}

	/// <summary>Sets the checked state without raising CheckChanged.</summary>
	public void SetIsChecked(bool value)
	{
		isChecked = value;
		Invalidate();
	}

	protected internal override void OnClick(dfMouseEventArgs args)
	{
		IsChecked = !IsChecked;
		base.OnClick(args);
	}
}

public class dfProgressBar : dfControl
{
	[SerializeField] protected float minValue;
	[SerializeField] protected float maxValue = 1f;
	[SerializeField] protected float value;
	[SerializeField] protected string backgroundSprite;
	[SerializeField] protected Color32 progressColor = new Color32(255, 255, 255, 255);

	public event PropertyChangedEventHandler<float> ValueChanged;

	/// <summary>The progress, kept between the bar's minimum and maximum.</summary>
	public float Value
	{
		get { return value; }
		set
		{
			value = Mathf.Clamp(value, minValue, maxValue);
			if (value == this.value)
				return;
			this.value = value;
			Invalidate();
			RaiseChanged(ValueChanged, "OnValueChanged", value);
		}
	}

	public string BackgroundSprite
	{
		get { return backgroundSprite; }
		set { backgroundSprite = value; Invalidate(); }
	}

	public Color32 ProgressColor
	{
		get { return progressColor; }
		set { progressColor = value; Invalidate(); }
	}
}

public class dfSlider : dfControl
{
	[SerializeField] protected float minValue;
	[SerializeField] protected float maxValue = 10f;
	[SerializeField] protected float value;
	[SerializeField] protected dfControl thumb;

	public dfSlider()
	{
		autoFocus = true;
	}

	/// <summary>The value, kept between the slider's minimum and maximum; a change signals OnValueChanged.</summary>
	public float Value
	{
		get { return value; }
		set
		{
			float old = this.value;
			SetValue(value);
			if (this.value == old)
				return;
			Signal("OnValueChanged", this, this.value);
		}
	}

	/// <summary>Sets the value (kept in range) without signalling OnValueChanged.</summary>
	public void SetValue(float value)
	{
		this.value = Mathf.Clamp(value, minValue, maxValue);
		Invalidate();
	}

	/// <summary>The thumb control; the slider makes one when none was given.</summary>
	public dfControl Thumb
	{
		get
		{
			if (thumb == null)
			{
				thumb = AddControl<dfSprite>();
				thumb.name = "Thumb";
			}
			return thumb;
		}
		set { thumb = value; }
	}
}

public class dfTextbox : dfInteractiveBase
{
	[SerializeField] protected string text = "";
	[SerializeField] protected int cursorIndex;
	[SerializeField] protected Color32 selectionBackgroundColor = new Color32(0, 105, 210, 255);

	public event PropertyChangedEventHandler<string> TextChanged;

	public string Text
	{
		get { return text; }
		set
		{
			value = value ?? "";
			if (value == text)
				return;
			text = value;
			cursorIndex = Mathf.Min(cursorIndex, text.Length);
			Invalidate();
			RaiseChanged(TextChanged, "OnTextChanged", text);
		}
	}

	/// <summary>The cursor's place in the text, 0 to Text.Length.</summary>
	public int CursorIndex
	{
		get { return cursorIndex; }
		set { cursorIndex = Mathf.Clamp(value, 0, text.Length); }
	}

	public Color32 SelectionBackgroundColor
	{
		get { return selectionBackgroundColor; }
		set { selectionBackgroundColor = value; Invalidate(); }
	}
}

/// <summary>The pages of a tabstrip.</summary>
public class dfTabContainer : dfControl
{
}

/// <summary>A row of tabs (its child controls), one of them selected; a click on a tab selects it.</summary>
public class dfTabstrip : dfControl
{
	[SerializeField] protected int selectedIndex;

	public event PropertyChangedEventHandler<int> SelectedIndexChanged;

	/// <summary>The selected tab, kept within the tabs.</summary>
	public int SelectedIndex
	{
		get { return selectedIndex; }
		set
		{
			int count = Controls.Count;
			value = count > 0 ? Mathf.Clamp(value, 0, count - 1) : -1;
			if (value == selectedIndex)
				return;
			selectedIndex = value;
			Invalidate();
			RaiseChanged(SelectedIndexChanged, "OnSelectedIndexChanged", value);
		}
	}

	protected internal override void OnClick(dfMouseEventArgs args)
	{
		var tab = args.Source;
		while (tab != null && tab.Parent != this)
			tab = tab.Parent;
		int index = Controls.IndexOf(tab);
		if (index >= 0)
			SelectedIndex = index;
		base.OnClick(args);
	}
}

/// <summary>
/// A label of marked-up text in a scrolling view. With no renderer, the height of the content is
/// reckoned from the text: the characters that fit in a line at half the font size each, and lines
/// of 1.25 times the font size.
/// </summary>
public class dfRichTextLabel : dfControl
{
	[SerializeField] protected string text = "";
	[SerializeField] protected int fontSize = 16;
	[SerializeField] protected Vector2 scrollPosition;

	/// <summary>The controls shown while the text is longer than the label (scroll hints).</summary>
	public List<dfControl> ScrollingIcons = new List<dfControl>();

	public string Text
	{
		get { return text; }
		set
		{
			text = value ?? "";
			UpdateScrolling();
		}
	}

	public int FontSize
	{
		get { return fontSize; }
		set
		{
			fontSize = Mathf.Max(1, value);
			UpdateScrolling();
		}
	}

	/// <summary>The size of the laid-out text.</summary>
	public Vector2 ContentSize
	{
		get
		{
			int perLine = Mathf.Max(1, Mathf.FloorToInt(Width / (fontSize * 0.5f)));
			int lines = 0;
			foreach (var paragraph in text.Split('\n'))
				lines += Mathf.Max(1, Mathf.CeilToInt((float)paragraph.Length / perLine));
			return new Vector2(Width, lines * fontSize * 1.25f);
		}
	}

	/// <summary>The scrolled offset of the text, kept between zero and ContentSize less Size.</summary>
	public Vector2 ScrollPosition
	{
		get { return scrollPosition; }
		set
		{
			var max = Vector2.Max(ContentSize - Size, Vector2.zero);
			scrollPosition = Vector2.Min(Vector2.Max(value, Vector2.zero), max);
			Invalidate();
		}
	}

	public override void PerformLayout()
	{
		UpdateScrolling();
		base.PerformLayout();
	}

	protected internal override void OnSizeChanged()
	{
		UpdateScrolling();
		base.OnSizeChanged();
	}

	/// <summary>Keeps the scrolled offset within the content and shows the scroll hints while the text overflows.</summary>
	private void UpdateScrolling()
	{
		ScrollPosition = scrollPosition;
		bool overflows = ContentSize.y > Height;
		foreach (var icon in ScrollingIcons.Where(i => i != null))
			icon.IsVisible = overflows;
	}
}
