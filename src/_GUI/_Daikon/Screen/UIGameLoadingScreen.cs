/*
 * Fills the per-team player slots of the match loading screen. In multiplayer, unless
 * reconnecting, it also animates each player's load status. Setup matches each player to an
 * in-game hero by character name and writes the avatar, portrait and name into that slot,
 * highlighting the local player. GetAvatarForPlayer picks the image: the hero icon for the other
 * team in co-op, a rank-based avatar for bots, and otherwise the player's chosen avatar.
 * UpdateLoadingProgress runs without end every 0.05 s, reading each player's Loaded flag and
 * NetworkManager.PeersLoaded. It stops only when Unity stops the coroutine, for example when the
 * object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _GUI._Daikon.Common;
using _GUI._Daikon.Core;
using Assets._GUI._Daikon;
using Assets._Client;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace _GUI._Daikon.Screen
{
	public class UIGameLoadingScreen : UIElement
	{
		#region FIELDS

		public List<UILoadingScreenPlayerSlot> westTeamSlots;
		public List<UILoadingScreenPlayerSlot> eastTeamSlots;
		public Color32 HighlightedPlayerNameColor;
		public Color32 HighlightedPlayerNameColorBottom;
		public Color32 PlayerNameColor;
		public Color32 PlayerNameColorBottom;
		public dfLabel loadingGameLabel;

		#endregion

		#region UTILS

		public void Setup(ICollection<IPlayer> players)
		{
			// Only heroes flagged isUsedInGame count. A player whose CharacterName matches none of
			// them leaves their slot untouched.
			var heroes = PersistentSingleton<InitDataManager>.instance.GetAviableHeroes().Where(x => x.isUsedInGame).ToArray();

			foreach (var player in players)
			{
				foreach (HeroInitValues hero in heroes)
				{
					if (hero.entityName == player.CharacterName)
					{
						// A slot outside 0..2 is logged and rewritten to 0 on the player itself.
						// Each team slot list therefore needs at least three entries.
						if (player.SlotNumber < 0 || player.SlotNumber > 2)
						{
							Debug.LogError(player.Name + " slots number is out of range: " + player.SlotNumber);
							player.SlotNumber = 0;
						}

						// Players on neither team are skipped.
						if (player.Team == Team.West)
						{
							westTeamSlots[player.SlotNumber].playerAvatar.Texture = GetAvatarForPlayer(player, hero);
							westTeamSlots[player.SlotNumber].playerPortrait.Texture = GUIManager.GetEntityPortrait(hero.lobbyDataPackage);

							westTeamSlots[player.SlotNumber].playerName.Text = player.Name;
							// The local player is recognised by comparing names.
							if (PlayerManager.instance.PlayerName == player.Name)
							{
								westTeamSlots[player.SlotNumber].playerName.Color = HighlightedPlayerNameColor;
								westTeamSlots[player.SlotNumber].playerName.BottomColor = HighlightedPlayerNameColorBottom;
								westTeamSlots[player.SlotNumber].selectHighlight.Show();
								westTeamSlots[player.SlotNumber].selectHighlightFrame.Show();
							}
							else
							{
								westTeamSlots[player.SlotNumber].selectHighlight.Hide();
								westTeamSlots[player.SlotNumber].selectHighlightFrame.Hide();
								westTeamSlots[player.SlotNumber].playerName.Color = PlayerNameColor;
								westTeamSlots[player.SlotNumber].playerName.BottomColor = PlayerNameColorBottom;
							}
						}
						else if (player.Team == Team.East)
						{
							eastTeamSlots[player.SlotNumber].playerAvatar.Texture = GetAvatarForPlayer(player, hero);
							eastTeamSlots[player.SlotNumber].playerPortrait.Texture = GUIManager.GetEntityPortrait(hero.lobbyDataPackage);
							eastTeamSlots[player.SlotNumber].playerName.Text = player.Name;
							if (PlayerManager.instance.PlayerName == player.Name)
							{
								eastTeamSlots[player.SlotNumber].playerName.Color = HighlightedPlayerNameColor;
								eastTeamSlots[player.SlotNumber].playerName.BottomColor = HighlightedPlayerNameColorBottom;
								eastTeamSlots[player.SlotNumber].selectHighlight.Show();
								eastTeamSlots[player.SlotNumber].selectHighlightFrame.Show();
							}
							else
							{
								eastTeamSlots[player.SlotNumber].selectHighlight.Hide();
								eastTeamSlots[player.SlotNumber].selectHighlightFrame.Hide();
								eastTeamSlots[player.SlotNumber].playerName.Color = PlayerNameColor;
								eastTeamSlots[player.SlotNumber].playerName.BottomColor = PlayerNameColorBottom;
							}
						}
					}
				}
			}

			// The progress animation runs only in multiplayer, and not while reconnecting.
			if (NetworkManager.instance.isMultiplayer && !NetworkManager.instance.reconnecting)
			{
				StartCoroutine(UpdateLoadingProgress(players));
			}
		}

		private bool IsCoopGame(QuickgameData.RoomTag roomtag)
		{
			return roomtag == QuickgameData.RoomTag.coop_1v1 ||
					roomtag == QuickgameData.RoomTag.coop_3v3 ||
					roomtag == QuickgameData.RoomTag.coop_offline;
		}
		Texture2D GetAvatarForPlayer(IPlayer player, HeroInitValues info)
		{
			// In co-op modes, players on the other team from the local player show their hero icon
			// instead of an avatar.
			if (IsCoopGame(PlayerManager.CachedRoomTag) && NetworkManager.instance.LocalPlayer.Team != player.Team)
			{
				return GUIManager.GetEntityIcon(info.lobbyDataPackage); //hero icon on loading screen
			}

			// A bot gets a rank avatar only when the lobby logic confirms it holds that slot.
			if (player.IsBot && RoomLobbyLogic.IsSlotOccupiedByBot(player.Team, player.SlotNumber))
			{
				var rank = ServiceManager.OutGameUserProfile.Rank;
				// A rank of -1 is replaced by 15 before bot ranks are derived.
				if (rank == -1)
					rank = 15; 

				// The offset is 0..5, so bot ranks span rank-3 to rank+2 before clamping. With
				// seed 10, a team that casts to 1 and slot 2, the offset is (10+3+2)%6 = 3. Rank
				// 15 then gives 15-3+3 = 15. A given seed always yields the same rank for a slot.
				var botRankOffset = (RoomLobbyLogic.RandomSeedForBotNames + (byte)player.Team * 3 + player.SlotNumber) % 6;
				var botRank = Mathf.Clamp(rank - 3 + botRankOffset, UserProfile.MaxRank, UserProfile.MinRank);
				return AvatarManager.instance.GetAvatarByRank(botRank).Texture;
			}

			// A null or empty Avatar falls back to the hero icon.
			return string.IsNullOrEmpty(player.Avatar) ? GUIManager.GetEntityIcon(info.lobbyDataPackage) : AvatarManager.instance.GetAvatarByName(player.Avatar).Texture;
		}

		IEnumerator UpdateLoadingProgress(ICollection<IPlayer> playersOnStart)
		{
			// Counts 0.05 s ticks and drives the pulsing colours below.
			var timer = 0;
			var random = new System.Random();
			float colorRed = 0;

			while (true)
			{
				// Once PeersLoaded reaches the starting player count, the header switches to
				// waiting for the server.
				if (NetworkManager.instance.PeersLoaded >= playersOnStart.Count)
					loadingGameLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.LOADING_WAIT_SERVER);

				// Each player is read as a PlayerInfo to reach its Loaded flag.
				foreach (PlayerInfo peer in playersOnStart)
				{
					try
					{
						if (peer.Loaded)
						{
							if (peer.Team == Team.West)
							{
								westTeamSlots[peer.SlotNumber].statusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.LOADING_SCREEN_READY);
								westTeamSlots[peer.SlotNumber].statusLabel.Color = new Color(0f, 1f, 0f, 1f);
							}
							else if (peer.Team == Team.East)
							{
								eastTeamSlots[peer.SlotNumber].statusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.LOADING_SCREEN_READY);
								eastTeamSlots[peer.SlotNumber].statusLabel.Color = new Color(0f, 1f, 0f, 1f);
							}
						}
						else if (NetworkManager.instance.PeersLoaded >= playersOnStart.Count)
						{
							if (peer.Team == Team.West)
							{
								westTeamSlots[peer.SlotNumber].statusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.IN_GAME_JOINING);
								westTeamSlots[peer.SlotNumber].statusLabel.Color = new Color(1f, 0f, 0f, 1f);
							}
							else if (peer.Team == Team.East)
							{
								eastTeamSlots[peer.SlotNumber].statusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.IN_GAME_JOINING);
								eastTeamSlots[peer.SlotNumber].statusLabel.Color = new Color(1f, 0f, 0f, 1f);
							}
						}
						else
						{
							// A sawtooth that rises over each 24 ticks (1.2 s). At timer 30, 6/24
							// = 0.25, so red is 0.25. This is recomputed for each unloaded player,
							// with the same result.
							colorRed = Mathf.Lerp(0f, 255f, (timer % 24) / 24f);
							loadingGameLabel.Color = new Color(colorRed / 255f, 0.0f, 0.0f);

							// Rises as timer/24 during the first 24 ticks, then falls from 1
							// towards 0 within each cycle. At timer 10 the value is about 0.417,
							// giving cutColor about 0.042. At timer 30 it is (24-6)/24 = 0.75,
							// giving 0.075.
							float time = timer >= 24 ? (24 - timer % 24) / 24f : timer / 24f;
							float cutColor = Mathf.Lerp(0f, 0.1f, time);

							// Next(4) returns 0..3, and PadRight never shortens the string, so 1
							// to 3 dots appear. One dot comes from both 0 and 1.
							string remains = ".".PadRight(random.Next(4), '.');

							if (peer.Team == Team.West)
							{
								westTeamSlots[peer.SlotNumber].statusLabel.Text = "LOADING" + remains;
								westTeamSlots[peer.SlotNumber].statusLabel.Color = new Color(0.73f - cutColor, 0.36f - cutColor, 0.44f - cutColor, 1f);
							}
							else if (peer.Team == Team.East)
							{
								eastTeamSlots[peer.SlotNumber].statusLabel.Text = "LOADING" + remains;
								eastTeamSlots[peer.SlotNumber].statusLabel.Color = new Color(0.73f - cutColor, 0.36f - cutColor, 0.44f - cutColor, 1f);
							}
						}
					}
					catch (System.Exception e)
					{
						// A failure is logged along with every slot's state, and the loop moves on
						// to the next peer.
						Debug.LogException(e);
						Debug.Log(playersOnStart);
						foreach (var westTeamSlot in westTeamSlots)
						{
							Debug.Log(iInfo(westTeamSlot));
						} 
						foreach (var eastTeamSlot in eastTeamSlots)
						{
							Debug.Log(iInfo(eastTeamSlot));
						}
					}
				}
				timer++;
				// Twenty ticks per second. Nothing inside the loop ends it.
				yield return new WaitForSeconds(0.05f);
			}
		}

		private object iInfo(UILoadingScreenPlayerSlot item)
		{
			// Dumps one slot's name, texture names and status text for the error log above.
			return string.Format("playerName.Text={0}, playerAvatar.Texture={1}, playerPortrait.Texture={2}, statusLabel.Text={3}", item.playerName.Text, item.playerAvatar.Texture.name, item.playerPortrait.Texture.name, item.statusLabel.Text);
		}
		#endregion
	}
}
