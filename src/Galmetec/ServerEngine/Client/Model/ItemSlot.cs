/*
 * Pairs a slot type string with the Item bound to it. CheckVersion asks the server whether this
 * type matches its own definition by sending Version as Hash and the assembly-qualified type name
 * as Item.
 */
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.JsonFx;

namespace Galmetec.ServerEngine.Client.Model
{
    public class ItemSlot
    {
        public readonly string Version = "1.0.0";

        public string Type { get; set; }

        public Item BindedItem { get; set; }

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
            string typeName = typeof(ItemSlot).AssemblyQualifiedName;

            string serializedTypeName = JsonWriter.Serialize(new { Hash = Version, Item = typeName });
            string serializedResult = communication.SendAndRecive(serializedTypeName);
            // bool.Parse accepts only a True or False reply, ignoring case and surrounding spaces,
            // and throws on any other text.
            bool result = bool.Parse(serializedResult);
            return result;
        }
    }
}
