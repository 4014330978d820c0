/*
 * Holds a player's per-hero progress and statistics as settable properties, with lists of item
 * slots, proficiencies and skill upgrades. The constructor creates empty lists, so a new instance
 * starts with no null collections. CheckVersion asks the server whether its definition of this
 * type matches, sending the Version string and the assembly-qualified type name.
 */
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.JsonFx;
using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
	public class HeroUserData
    {
        private bool _isUnlocked;
        
        /// <summary>
        /// Sent as the Hash value in CheckVersion's request.
        /// </summary>
        public readonly string Version = "1.0.0";

        public string DefId { get; set; }

        public bool IsUnlocked { get { return true; } set { _isUnlocked = value; } } 

        public int Exp{ get; set; } 
        
        public int NextLevelProgressPercentage{ get; set; } 
        
        public int Level{ get; set; } 
        
        public int PicksCount{ get; set; } 
        
        public int TotalKills{ get; set; } 
        
        public int TotalWins{ get; set; } 
        
        public int TotalDeaths{ get; set; }

        public List<ItemSlot> ItemSlots { get; set; }

        public List<Proficiency> Proficiencies { get; set; }

        public List<SkillUpgrade> SkillUpgrades { get; set; }

        public HeroUserData()
        {
            ItemSlots = new System.Collections.Generic.List<ItemSlot>();
            Proficiencies = new System.Collections.Generic.List<Proficiency>();
            SkillUpgrades = new System.Collections.Generic.List<SkillUpgrade>();
        }

        /// <summary>
        /// Ellenőrzi  hogy a kliens klienssel a szerveren meghívott 
        /// osztály azonos-e a szerver forráskód alapaján készített osztállyal
        /// </summary>
        /// <returns></returns>
        public bool CheckVersion()
        {
            string url = "https://game-server.example:8082/system/CheckVersion";
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(url);
            // The assembly-qualified name includes namespace and assembly, so a moved or renamed
            // type sends a different name.
            string typeName = typeof(HeroUserData).AssemblyQualifiedName;

            string serializedTypeName = JsonWriter.Serialize(new { Hash = Version, Item = typeName });
            // The reply must be a Boolean literal: bool.Parse accepts True or False, ignoring case
            // and surrounding spaces. It throws FormatException on anything else and
            // ArgumentNullException on null.
            string serializedResult = communication.SendAndRecive(serializedTypeName);
            bool result = bool.Parse(serializedResult);
            return result;
        }
    }
}
