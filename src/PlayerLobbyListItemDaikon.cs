/*
 * Drives one player slot in the room lobby list, identified by the team and slot index passed to
 * Init. Select fills the slot from a PlayerInfo and highlights it when it belongs to the local
 * player; Clear returns it to an empty, bot or connecting state and restores the default avatar
 * captured in Init. Property setters push their values straight into the name label, avatar sprite
 * and ready background.
 */
using Assets._GUI;
using Assets._Client;
using Assets._Manager;
using Assets._Network;
using Matrix;

public class PlayerLobbyListItemDaikon : _GUI._Daikon.Core.UIElement
{

    public dfLabel labelPlayerName;
    public dfTextureSprite avatar;
    public dfSprite selectedCharBlood;
    public dfSprite BG;
    public dfSprite lockedBG;

    private bool isActive = false;
    private bool isSelected = false;
    private bool isReady = false;
    private string playerName;
    private int playerSlot;
    private Team playerTeam;
    /// <summary>
    /// -1 means no player occupies the slot; Clear resets it to this value.
    /// </summary>
    private int playerID = -1;
    private HeroInitValues playerHero;

    private UnityEngine.Texture2D textureDefault;
    
    public void Init(Team team, int slot) {
        playerTeam = team;
        playerSlot = slot;

        // The avatar sprite's starting texture is kept so Clear can restore it; if Clear runs
        // before Init, the avatar is set to null.
        textureDefault = avatar.Texture as UnityEngine.Texture2D;
        selectedCharBlood.IsVisible = false;
        BG.IsVisible = true;
    }

    public int PlayerSlot {
        get {
            return playerSlot;
        }
    }

    public int PlayerID {
        get {
            return playerID;
        }
        set {
            playerID = value;
        }
    }
    public string PlayerName {
        get {
            return playerName;
        }
        set {
            playerName = value;
            labelPlayerName.Text = value;
        }
    }
    public Team PlayerTeam {
        get {
            return playerTeam;
        }
    }
    public HeroInitValues PlayerHero {
        get {
            return playerHero;
        }

        set {
            playerHero = value;
            // The icon is read from the hero's lobbyDataPackage, so assigning a null hero throws.
            avatar.Texture = GUIManager.GetEntityIcon(playerHero.lobbyDataPackage);
        }
    }
    public UnityEngine.Texture2D Avatar {
        get {
            return avatar.Texture as UnityEngine.Texture2D;
        }

        set {
            avatar.Texture = value;
        }
    }
    public bool IsSelected {
        get {
            return isSelected;
        }

        set {
            isSelected = value;
        }
    }
    public bool IsReady {
        get {
            return isReady;
        }

        set {
            isReady = value;
            if(isReady) {
                lockedBG.IsVisible = true;
            } else {
                lockedBG.IsVisible = false;
            }
        }
    }

    public void Select(PlayerInfo player) {
        PlayerID = player.ID;
        PlayerName = player.Name;

		// The name label is given the English font here, whereas Clear uses the current language's
		// font.
		labelPlayerName.Font = LanguageManager.GetFontForLanguage(labelPlayerName.Font, labelPlayerName.Atlas.name, dfLanguageCode.EN );
		 
        // Only the local player's slot shows the blood highlight in place of the normal
        // background.
        if (Singleton<NetworkManager>.instance.LocalPlayer != null && Singleton<NetworkManager>.instance.LocalPlayer.ID == playerID) {
            selectedCharBlood.IsVisible = true;
            BG.IsVisible = false;
        }
        else {
            selectedCharBlood.IsVisible = false;
            BG.IsVisible = true;
        }

        IsSelected = true;
    }

    public void Clear(Room room) {
        PlayerID = -1;
        
        // Label text is picked in order: no room means an empty slot; in coop every East slot
        // shows <Bot>; a slot RoomLobbyLogic reports as a bot gets that bot's name; anything else
        // shows the connecting text. For example, a West slot in coop with no bot shows
        // connecting.
        if(room != null) {
            if(room.IsCoop && PlayerTeam == Team.East) {
                PlayerName = "<Bot>";
            }
            else if(RoomLobbyLogic.IsSlotOccupiedByBot(PlayerTeam, playerSlot)) {
                PlayerName = RoomLobbyLogic.GetBotNameForTeamAndSlot(PlayerTeam, playerSlot);
            }
            else {
                PlayerName = LanguageManager.GetLocalizedString(LocalizationKey.POPUP_CONNECTING);
            }
        }
        else {
            PlayerName = LanguageManager.GetLocalizedString(LocalizationKey.EMPTY_SLOT);
        }

        labelPlayerName.Font = LanguageManager.GetFontForLanguage(labelPlayerName.Font, labelPlayerName.Atlas.name, labelPlayerName.languageManager.CurrentLanguage );


        selectedCharBlood.IsVisible = false;
        BG.IsVisible = true;
        avatar.Texture = textureDefault;
        IsSelected = false;
        IsReady = false;
    }

}
