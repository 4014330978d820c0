/*
 * Shows a tooltip for one avatar. Show fills in the portrait, the rank text and the owned
 * background through SetActive, then shows a full-screen shadow whose click closes the tooltip.
 * SetActive moves the tooltip onto the shadow's parent panel so it draws above the shadow. Hide
 * removes the shadow click handler that Show added. Start ties Hide to the mini friends menu
 * opening and to any menu change, and OnDestroy unhooks both.
 */
using UnityEngine;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using Assets._Manager;
using _GUI._Daikon.Popup;


/// <summary>
/// Accounts ICON tooltip window
/// </summary>
public class UIAccountAvatarTooltip : UIElement
{
	public dfLabel labelRank;
	public dfLabel labelRequirements;
	
	public dfTextureSprite avatarTexture;
	public dfSprite fullScreenShadow;
	public dfSprite OwnedBackground;
			
	protected override void Start()
	{
		// Hide is hooked only if the mini friends menu instance already exists when Start runs.
		if (UIMiniFriendsMenu.instance != null)
		{
			UIMiniFriendsMenu.instance.OnMiniFriendsMenuShow += this.Hide;
		}
		if (PersistentSingleton<UIMenuManager>.instance != null)
		{
			PersistentSingleton<UIMenuManager>.instance.onMenuChanged += OnMenuChanged;
		}
	}

    private void OnMenuChanged(UIMenuType ret)
	{
	    // The visibility check means a menu change while the tooltip is closed does not run Hide's
	    // teardown.
	    if (Control.IsVisible)
	    {
	        Hide();
	    }
	}
	
	public void Show(AvatarModel avatar, Vector3? posiiton, bool isOwned)
    {
        // SetActive sets the content and position before base.Show is called.
        SetActive(avatar, posiiton, isOwned);
		base.Show();
	}
	
	/// <summary>
	/// Setup hovered avatar label rank.
	/// </summary>
	/// <param name="avatar">Hovered avtar.</param>
	private void SetRankLabel(AvatarModel avatar)
	{
		// The branches are checked in order: a requiredRank of -1, then IsSpecial, then a
		// non-empty HeroId, then the season-and-rank text. The first match wins, so a special
		// avatar with requiredRank -1 still gets the any-rank text.
		labelRequirements.Text = LanguageManager.GetLocalizedString(LocalizationKey.ACCOUNT_AVATRA_REQUIREMENTS);

        if (avatar.requiredRank == -1)
		{
			labelRank.Text = LanguageManager.GetLocalizedString(LocalizationKey.ACCOUNT_AVATRA_RANK_ANY);
		}
		else
		if (avatar.IsSpecial)
		{
			// special person
			labelRank.Text = string.Format(LanguageManager.GetLocalizedString(LocalizationKey.ACCOUNT_AVATRA_RANK_LVL_SPECIAL), avatar.requiredRank);
		}
        else
		if (!avatar.HeroId.IsEmptyOrNull())
		{
			// The text is built in pieces. For example, a First avatar of type Kills gets the
			// finish-season text, a space, the first text, a space, then the kills text. Ranks or
			// types outside these cases add nothing.
			labelRank.Text = LanguageManager.GetLocalizedString(LocalizationKey.FINISH_SEASON) + " ";

            switch (avatar.HeroAvatarRank)
            {
                case AvatarModel.AvatarRank.First:
				labelRank.Text += LanguageManager.GetLocalizedString(LocalizationKey.FIRST) + " ";
                break;
                case AvatarModel.AvatarRank.Top25:
				labelRank.Text += LanguageManager.GetLocalizedString(LocalizationKey.TOP25) + " ";
                break;
            }

            switch (avatar.HeroAvatarRankType)
            {
                case AvatarModel.HeroAvatarType.Kills:
				labelRank.Text += LanguageManager.GetLocalizedString(LocalizationKey.KILLS_RANK);
				break;
                case AvatarModel.HeroAvatarType.Wins:
				labelRank.Text += LanguageManager.GetLocalizedString(LocalizationKey.WINS_RANK);
				break;
            }
        }
		else
		{
			// regular rank
			string rankStrings = string.Format(LanguageManager.GetLocalizedString(LocalizationKey.ACCOUNT_AVATRA_RANK_LVL), avatar.SeasonNumber, avatar.requiredRank);
			// Avatars from other seasons have the unavailable text added after a space.
			if (!avatar.IsFromCurrentSeason())
			{
				rankStrings += " " +LanguageManager.GetLocalizedString(LocalizationKey.ACCOUNT_AVATRA_UNAVAILABLE);
			}
			labelRank.Text = rankStrings;
		}
	}
	
	private void SetActive(AvatarModel avatar, Vector3? posiiton, bool isOwned, EnergyType energyType = EnergyType.Mana)
    {
		fullScreenShadow.Show();
		// Hide removes this handler again, so each Show should be paired with a Hide.
		fullScreenShadow.Click += ShadowClick;
		
		avatarTexture.Texture = avatar.Texture;
		
		SetRankLabel(avatar);
		
		var avatarsPanel = fullScreenShadow.Parent;
		var currentPanel = Control.Parent;
		// Move the tooltip to the shadow's panel, will be on top
		if (currentPanel != avatarsPanel)
		{
			// Before the move, the tooltip is taken off its current parent with false as the
			// second argument. BringToFront then raises it above the shadow within the new panel.
			currentPanel.RemoveControl(Control, false);
			avatarsPanel.AddControl(Control);
			Control.BringToFront();
		}
			
		// With no position given, the tooltip stays where it was last placed.
		if (posiiton.HasValue)
		{
			Control.Position = posiiton.Value;
		}
		
		if (isOwned)
		{
			OwnedBackground.Show();
		}
		else
		{
			OwnedBackground.Hide();
		}
		
		
		Control.Show();
	}
	
	private void ShadowClick(dfControl control, dfMouseEventArgs mouseEvent)
	{
		Hide();
	}
	
	void OnDestroy()
	{
		// Removing a handler that is not attached does nothing on a C# event, so this runs even if
		// Hide already removed it.
		fullScreenShadow.Click -= ShadowClick;
		
		if (UIMiniFriendsMenu.instance != null)
		{
			UIMiniFriendsMenu.instance.OnMiniFriendsMenuShow -= this.Hide;
		}
		if (PersistentSingleton<UIMenuManager>.instance != null)
		{
			PersistentSingleton<UIMenuManager>.instance.onMenuChanged -= OnMenuChanged;
		}
	}
	
	public override void Hide()
	{
		base.Hide();
		
		Control.Hide();
		fullScreenShadow.Hide();
		// Removing the handler here keeps one shadow click from closing the tooltip again after a
		// later Show.
		fullScreenShadow.Click -= ShadowClick;
	}
}
