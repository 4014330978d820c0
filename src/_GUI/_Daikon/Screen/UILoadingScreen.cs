/*
 * Full-screen loading overlay, reachable through a static instance, used both for menu loads and
 * for game loads. A game load hands the player slots to one of two UIGameLoadingScreen layouts
 * chosen by aspect ratio. SetPlayers and Show(LoadingGame) use the same ratio test, so they fill
 * and show the same layout.
 */
using System.Collections;
using System.Collections.Generic;
using _GUI._Daikon.Common;
using _GUI._Daikon.Core;
using Assets._GUI._Daikon;
using Assets._Client;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace _GUI._Daikon.Screen
{
	public class UILoadingScreen : UIElement
	{
		#region TYPES

		public enum LoadingType
		{
			LoadingMenu,
			LoadingGame
		}
		#endregion

		#region FIELDS
		public static UILoadingScreen instance;
		public dfControl preloader;
		public dfLabel MapName;
		public dfLabel MapMode;
		public GameObject PlayerChampionPrefab;
		public UIGameLoadingScreen gameLoadingScreen43;
		public UIGameLoadingScreen gameLoadingScreen169;
		ICollection<IPlayer> players = null;
		LoadingType currentType;
		#endregion

		#region UTILS

		protected override void Start()
		{
			// Set in Start rather than Awake, so the instance is null before Start runs. OnDestroy
			// clears it.
			instance = this;
            base.Start();

			// currentType still has its default LoadingMenu value here, so this hide takes effect
			// at once.
			Hide();
        }
		private void OnDestroy()
		{
			instance = null;
		}

		public void SetPlayers(ICollection<IPlayer> _players)
		{
			players = _players;

			// For example, 1920x1080 gives 1.78 and the 16:9 layout, while 1024x768 gives 1.33 and
			// the 4:3 layout. An exact 1.5, such as 960x640, also uses 16:9.
			float aspectrate = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
			if (aspectrate >= 1.5)
			{
				gameLoadingScreen169.Setup(_players);
			}
			else
			{
				gameLoadingScreen43.Setup(_players);
			}
		}

		public void SetLoadingTargetName(string name, string mode)
		{
			MapName.Text = name;
			MapMode.Text = mode;
		}

		public void Show(LoadingType type)
		{
			base.Show();
			preloader.Show();
			currentType = type;
			switch (type)
			{
				case LoadingType.LoadingMenu:
					gameLoadingScreen43.Hide();
					gameLoadingScreen169.Hide();
					// A menu load hides both layouts and clears the map labels.
					MapName.Text = string.Empty;
					MapMode.Text = string.Empty;
					break;
				case LoadingType.LoadingGame:
					float aspectrate = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
					if (aspectrate >= 1.5)
					{
						gameLoadingScreen169.Show();
					}
					else
					{
						gameLoadingScreen43.Show();
					}
					break;
			}
		}

		public override void Hide()
		{
			// After a game load, hiding waits one frame.
			if (currentType == LoadingType.LoadingGame)
			{
				StartCoroutine(HideWithDelay());
			}
			else
				base.Hide();
		}

		IEnumerator HideWithDelay()
		{
			yield return null;
			BaseHide();
		}

		/// <summary>
		/// Calls UIElement's Hide and bypasses this override, so the delayed call does not start
		/// another coroutine.
		/// </summary>
		void BaseHide()
		{
			base.Hide();
		}

		public void HidePreloader()
		{
			preloader.Hide();
		}
		#endregion
	}
}
