/*
 * Fills one leaderboard row from a user profile: avatar texture, username, a rank number and a
 * single stat value. Setup sets the shared fields, then SetupLayout picks which stat panel and
 * number format fit the tab, and SetupLocalPlayerBorder highlights the local player's row. Awake
 * must run before Setup, because both Setup and the focus handler use the control that Awake
 * caches; focusing the row asks the rank menu to scroll it into view.
 */
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

public class TopRankListItem : MonoBehaviour
{
    public dfTextureSprite Icon;
    public dfLabel Name;

    public dfLabel RankNumber;

    public dfPanel WinsPanel;
    public dfPanel KillsPanel;

    public dfLabel StatsLabel;

    public dfSprite LocalPlayerBackground;

    /// <summary>
    /// The dfControl on this same GameObject; it is unsubscribed in OnDestroy with the same handler
    /// added in Awake.
    /// </summary>
    private dfControl _mainControl;

    public void Awake()
    {
        _mainControl = GetComponent<dfControl>();

        _mainControl.EnterFocus += OnEnterFocus;
    }

    private void OnDestroy()
    {
        _mainControl.EnterFocus -= OnEnterFocus;
    }

    public void Setup(UserProfileDTO userProfileDTO, UIRankMenu.RankMenuTabType displayLayout, int position, bool isLocalPlayer, bool isLegendaryRank = false)
    {
        Icon.Texture = Singleton<AvatarManager>.instance.GetAvatarByName(userProfileDTO.Avatar).Texture;
        Name.Text = userProfileDTO.Username;

        // Hiding and then showing makes the row visible whatever its previous state was.
        _mainControl.Hide();
        _mainControl.Show();

        SetupLayout(displayLayout, userProfileDTO, position, isLegendaryRank);
        SetupLocalPlayerBorder(isLocalPlayer);
    }

    private void SetupLocalPlayerBorder(bool isLocalPlayer)
    {
        if (isLocalPlayer)
        {
            LocalPlayerBackground.Show();
        }
        else
        {
            LocalPlayerBackground.Hide();
        }
    }

    private void SetupLayout(UIRankMenu.RankMenuTabType displayLayout, UserProfileDTO userProfileDTO, int position, bool isLegendaryRank)
    {
        // Both panels are hidden first so that only the current tab's panel ends up shown; a tab
        // type not listed below leaves both hidden and the number and stat labels unchanged.
        HideStatPanels();

        switch (displayLayout)
        {
            case UIRankMenu.RankMenuTabType.Rank:
            case UIRankMenu.RankMenuTabType.TeamRank:
                // Legendary rank shows Score instead of TotalWins. A position of 0 or below
                // becomes " ? ", and position 3 becomes "3.".
                StatsLabel.Text = isLegendaryRank ? userProfileDTO.Score.ToString() : userProfileDTO.TotalWins.ToString();
                RankNumber.Text = position <= 0 ? " ? " : position + ".";
                WinsPanel.Show();
                break;

            case UIRankMenu.RankMenuTabType.CharactersByWin:
                StatsLabel.Text = userProfileDTO.Score.ToString();
                // Character tabs print the bare position with no dot and no check for zero, so 0
                // shows as "0".
                RankNumber.Text = position.ToString();
                WinsPanel.Show();
                break;

            case UIRankMenu.RankMenuTabType.CharactersByKill:
                StatsLabel.Text = userProfileDTO.Score.ToString();
                RankNumber.Text = position.ToString();
                KillsPanel.Show();
                break;
        }
    }

    private void HideStatPanels()
    {
        WinsPanel.Hide();
        KillsPanel.Hide();
    }

    public void OnEnterFocus(dfControl control, dfFocusEventArgs args)
    {
        UIRankMenu.instance.ScrollToControl(_mainControl);
    }
}
