using Assets;
using System;

namespace Assets.maps
{
using UnityEngine;
using Assets.maps;

	/// <summary>
	/// This class is used to class any maps in the game.
	/// </summary>
	[System.Serializable]
	public class Map 
	{

		/// <summary>
		/// The map name.
		/// </summary>
		public string mapName;
		
		/// <summary>
		/// The map type.
		/// </summary>
		public MapType mapType;

		/// <summary>
		/// The game mode this map is for.
		/// </summary>
		public GameMode gameMode;
		
		/// <summary>
		/// The scene name the map will use.
		/// </summary>
		public string mapSceneName;
		
		/// <summary>
		/// The localization key for this particular map.
		/// </summary>
		public string localizationKey;

        /// <summary>
        /// tells if this map is playable via Matchmaking or not.
        /// </summary>
        public bool isMatchMakingMap;

        /// <summary>
        /// The matchmaking shared audioclip file name
        /// </summary>
        public string musicFileName;
	}
}
