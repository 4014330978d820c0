/*
 * Byte keys for per-player properties. Every value is distinct, but not every byte from 234 to 255
 * is assigned. Because these keys are bytes, Extensions.MergeStringKeys and StripToStringKeys skip
 * them, unlike the string keys in RoomProperties. Code that reads these properties must use the
 * same byte as the code that writes them.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Network.DataSerializer;
using Assets._Network.DataSerializer.Base;
using Assets._Network.DataSerializer.Hero;
using Assets._Network.DataSerializer.HealingTower;
using Assets._Network.DataSerializer.Minion;
using Assets._Network.DataSerializer.Tower;
using UnityEngine;

namespace Assets._Network.Photon.LoadbalancingApi
{
    /// <summary>
    /// Class defines common Actor properties.
    /// </summary>
	public class ActorProperties
	{
        /// <summary>
        /// Each key is a byte, so a new key must lie in 0–255 and must not reuse a value below.
        /// </summary>
        public const byte PlayerName = 255;
        public const byte PlayerTeam = 254;
        public const byte IsSpectator = 252;
        public const byte PlayerCharacter = 250;
        public const byte PlayerIsReady = 249;
        public const byte PlayerPing = 248;
        public const byte PlayerFPS = 247;
        public const byte PlayerSlot = 245;
        public const byte LoadingProgress = 244;
        public const byte HeroID = 243;
        public const byte UserDBID = 241;
        public const byte SkinSet = 240;
        public const byte TeamData = 238;
        public const byte ClientVersion = 237;
        public const byte Level = 236;
        public const byte Avatar = 235;
        public const byte IsTeam = 234;
	}
}
