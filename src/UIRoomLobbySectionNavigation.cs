/*
 * Sets up pad navigation for the room lobby.
 */
using System.Collections;

using _GUI._Daikon.Menu.RoomLobby;

using UnityEngine;

public class UIRoomLobbySectionNavigation : UISectionNavigation
{
	private UIRoomLobby roomLobbyMenu;

	protected override void Initialize()
	{
		base.Initialize();
		roomLobbyMenu = (UIRoomLobby)Menu;
	}

	/// <summary>
	/// Links each champion card to its neighbours and joins the last card back to the first so left
	/// and right navigation wraps around. It then initializes the card list with the last card
	/// selected.
	/// </summary>
	protected override void ShowSection()
	{
		base.ShowSection();

		if (roomLobbyMenu.ChampionCards.Count == 0) return;

		var firstHero = roomLobbyMenu.ChampionCards[0].GetComponent<UISectionControl>();
		var lastHero = roomLobbyMenu.ChampionCards[roomLobbyMenu.ChampionCards.Count-1].GetComponent<UISectionControl>();

		for(int i = 0; i < roomLobbyMenu.ChampionCards.Count; i++)
		{
			var current = roomLobbyMenu.ChampionCards[i].gameObject.GetComponent<UISectionControl>();
			if (i > 0)
				current.SelectOnLeft = roomLobbyMenu.ChampionCards[i-1].GetComponent<dfControl>();
			if(i < roomLobbyMenu.ChampionCards.Count-1)
				current.SelectOnRight = roomLobbyMenu.ChampionCards[i+1].GetComponent<dfControl>();
		}

		firstHero.GetComponent<UISectionControl>().SelectOnLeft = lastHero.Control;
		lastHero.GetComponent<UISectionControl>().SelectOnRight = firstHero.Control;

		roomLobbyMenu.ChampionCardsScrollList.GetComponent<UISection>().selectedChild = lastHero;

		roomLobbyMenu.ChampionCardsScrollList.GetComponent<UISection>().Initialize();

		// Final selection waits one frame.
		StartCoroutine(SelectFirstHero());
	}

	/// <summary>
	/// Points the second section at the ready button or the start button. The start button wins
	/// when both are visible because it is checked second. Then it selects the card list's chosen
	/// child.
	/// </summary>
	IEnumerator SelectFirstHero()
	{
		yield return new WaitForEndOfFrame();

		if (roomLobbyMenu.readyButton.IsVisible)
			sections[1].selectedChild = roomLobbyMenu.readyButton.GetComponent<UISectionControl>();
		if (roomLobbyMenu.startButton.IsVisible)
			sections[1].selectedChild = roomLobbyMenu.startButton.GetComponent<UISectionControl>() as UISectionControl;

		roomLobbyMenu.ChampionCardsScrollList.GetComponent<UISection>().selectedChild.Select();
	}
}
