/*
 * Wraps each inventory endpoint as one blocking call. Each method builds a JSON object from its
 * own parameters with the shared writer settings, points a communication instance at
 * ServiceSettings.URL plus an inventory path, sends the text and turns the reply into items,
 * reagents, an inventory, strings, a count or a flag. Methods that return objects or lists give
 * null when the reply is empty or null. Boolean and Int32 results are parsed from the reply with
 * no such check. CheckVersion is the exception: it posts to a fixed system URL and serializes
 * without the class settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Galmetec.ServerEngine.Client.JsonFx;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Communication;

namespace Galmetec.ServerEngine.Client.Service
{
    public class InventoryService
    {
        /// <summary>
        /// Holds an empty string. CheckVersion sends its own empty literal rather than reading this
        /// field, so changing the field alone does not change what is sent.
        /// </summary>
        public readonly string Version = string.Empty;

        /// <summary>
        /// Set once in the constructor and reused by every request method except CheckVersion, so
        /// dates in any payload are written the same way.
        /// </summary>
        private JsonWriterSettings jsonWriterSettings;
        
        public InventoryService()
        {
            jsonWriterSettings = new JsonWriterSettings();
            // Writes each DateTime as whole milliseconds since 1970-01-01 UTC inside a Date
            // wrapper. For example, 2000-01-01T00:00:00Z gives 946684800000.
            jsonWriterSettings.DateTimeSerializer = delegate(JsonWriter x, DateTime value) {
                // Kind is Unspecified, but only its Ticks are read, so it serves as the epoch in
                // UTC.
                DateTime offset = new DateTime(1970, 1, 1, 0, 0, 0);
                // ToUniversalTime shifts Local and Unspecified values from local time and leaves
                // Utc values as they are. Dates before 1970 give a negative span.
                TimeSpan span = new TimeSpan(value.ToUniversalTime().Ticks - offset.Ticks);
                // The cast truncates toward zero: 1.9 ms becomes 1 and -1.9 ms becomes -1.
                long timestamp = (long)span.TotalMilliseconds;
                // Passes the text \/Date(946684800000)\/ to the writer. The backslashes come from
                // the verbatim strings.
                x.Write(@"\/Date(" + timestamp + @")\/");
            };
        }

        /// <summary>
        /// Sends {"userId":…,"page":…}. The parameter names become the JSON keys, so renaming a
        /// parameter changes what the endpoint receives.
        /// </summary>
        public List<Item> GetUserItemsByPage(System.Int32 userId,System.Int32 page)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            // The URL is set before SendAndRecive so the request goes to this endpoint.
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/GetUserItemsByPage");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId, page });
    
            string response = communication.SendAndRecive(sb.ToString());
            // An empty or null reply reaches the caller as null, not as an empty list.
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            // The deserialized value is cast to Item[] and copied into a new list. Any other
            // runtime type fails the cast with InvalidCastException, and a null value makes the
            // List constructor throw ArgumentNullException.
            List<Item> result = new List<Item>((Item[])r.Deserialize(typeof(List<Item>)));
            return result;
        }

        /// <summary>
        /// Same steps as GetUserItemsByPage, with only userId in the body.
        /// </summary>
        public List<Item> GetUserItems(System.Int32 userId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/GetUserItems");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            List<Item> result = new List<Item>((Item[])r.Deserialize(typeof(List<Item>)));
            return result;
        }

        /// <summary>
        /// Same request and reply handling as GetUserItems, sent to the overflow endpoint.
        /// </summary>
        public List<Item> GetUserOverflowItems(System.Int32 userId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/GetUserOverflowItems");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            List<Item> result = new List<Item>((Item[])r.Deserialize(typeof(List<Item>)));
            return result;
        }

        /// <summary>
        /// Sends userId and the string itemId, and reads back the reagents as an array copied into
        /// a list. An empty reply gives null.
        /// </summary>
        public List<Reagent> SalvageItem(System.Int32 userId,System.String itemId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/SalvageItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId, itemId });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            List<Reagent> result = new List<Reagent>((Reagent[])r.Deserialize(typeof(List<Reagent>)));
            return result;
        }

        /// <summary>
        /// Sends the item id, the target X/Y cell and the page as separate JSON keys.
        /// </summary>
        public Boolean ChangeItemPosition(System.Int32 userId,System.String itemId,System.Int32 newPosX,System.Int32 newPosY,System.Int32 newPage)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/ChangeItemPosition");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId, itemId, newPosX, newPosY, newPage });
    
            string response = communication.SendAndRecive(sb.ToString());
            // There is no empty check here. Boolean.Parse throws ArgumentNullException on null and
            // FormatException on any text other than true or false, ignoring case and surrounding
            // whitespace.
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Sends the whole list under the key "items". Every Item is serialized with the class
        /// settings, so any DateTime fields take the epoch form.
        /// </summary>
        public Boolean ChangeItemsPosition(System.Int32 userId,List<Item> items)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/ChangeItemsPosition");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId, items });
    
            string response = communication.SendAndRecive(sb.ToString());
            // Parsed the same way as ChangeItemPosition, so an empty reply throws.
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Returns one Item, or null when the reply is empty or null.
        /// </summary>
        public Item RestoreDestroyedItem(System.Int32 userId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/RestoreDestroyedItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            // The cast throws InvalidCastException if the reader produces some other type.
            Item result = (Item)r.Deserialize(typeof(Item));
            return result;
        }

        /// <summary>
        /// Sends userId and itemGameId, and reads one Item back the same way as
        /// RestoreDestroyedItem.
        /// </summary>
        public Item CraftItem(System.Int32 userId,System.String itemGameId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/CraftItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId, itemGameId });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            Item result = (Item)r.Deserialize(typeof(Item));
            return result;
        }

        /// <summary>
        /// Returns a page count parsed directly from the reply.
        /// </summary>
        public Int32 GetUserPagesCount(System.Int32 userId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/GetUserPagesCount");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId });
    
            string response = communication.SendAndRecive(sb.ToString());
            // Int32.Parse throws FormatException on empty or non-numeric text, OverflowException
            // outside the Int32 range, and ArgumentNullException on null.
            Int32 result = Int32.Parse(response);
            return result;
        }

        /// <summary>
        /// Same request and reply handling as RestoreDestroyedItem, sent to the last-destroyed-item
        /// endpoint.
        /// </summary>
        public Item GetUserLastDestroyedItem(System.Int32 userId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/GetUserLastDestroyedItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            Item result = (Item)r.Deserialize(typeof(Item));
            return result;
        }

        /// <summary>
        /// Returns the whole Inventory object, or null when the reply is empty.
        /// </summary>
        public Inventory GetUserInventory(System.Int32 userId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/GetUserInventory");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            Inventory result = (Inventory)r.Deserialize(typeof(Inventory));
            return result;
        }

        /// <summary>
        /// Sends the caller's definition ids under the key "initDataItemDefs" and returns the
        /// server's string list, or null when the reply is empty.
        /// </summary>
        public List<String> CheckForMissingItemDefs(List<String> initDataItemDefs)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/CheckForMissingItemDefs");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { initDataItemDefs });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            List<String> result = new List<String>((String[])r.Deserialize(typeof(List<String>)));
            return result;
        }

        /// <summary>
        /// Same body and reply handling as CheckForMissingItemDefs, sent to the additional-defs
        /// endpoint.
        /// </summary>
        public List<String> CheckForAdditionalItemDefs(List<String> initDataItemDefs)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/CheckForAdditionalItemDefs");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { initDataItemDefs });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            List<String> result = new List<String>((String[])r.Deserialize(typeof(List<String>)));
            return result;
        }

        /// <summary>
        /// Sends one ItemDef object under "itemDef" and parses a true/false reply that has no empty
        /// check.
        /// </summary>
        public Boolean Test_InsertDefItem(ItemDef itemDef)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/Test_InsertDefItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { itemDef });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Same pattern as Test_InsertDefItem, with a RandomItemDef under "randomItemDef".
        /// </summary>
        public Boolean Test_InsertRandomDefItem(RandomItemDef randomItemDef)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/Test_InsertRandomDefItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { randomItemDef });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Sends the user id, the full Item and the overflowAvailable flag as a JSON boolean. The
        /// reply is parsed as a bool.
        /// </summary>
        public Boolean Test_InsertItem(Int32 userId,Item item,Boolean overflowAvailable)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/Test_InsertItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId, item, overflowAvailable });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Sends userId and itemId. A reply other than true or false throws.
        /// </summary>
        public Boolean Test_RemoveItem(Int32 userId,String itemId)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "inventory/Inventory/Test_RemoveItem");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { userId, itemId });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

		/// <summary>
		/// Posts to a fixed URL rather than ServiceSettings.URL. The static JsonWriter.Serialize
		/// does not use jsonWriterSettings, which matters little because the body has no dates.
		/// </summary>
		public Boolean CheckVersion()
		{
			string url = "https://server.example:8082/system/CheckVersion";
			IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
			communication.SetUrl(url);
			// Sent under "version"; this local value, not the Version field, is what goes on the
			// wire.
			string systemWideVersion = string.Empty;
			// AssemblyQualifiedName includes the type name, assembly name, version, culture and
			// public key token. Building a new assembly version therefore changes the
			// "qualifiedName" value.
			string classVersion = typeof(InventoryService).AssemblyQualifiedName;
			string requestStr = JsonWriter.Serialize(new { version = systemWideVersion, qualifiedName = classVersion });
			string response = communication.SendAndRecive(requestStr);
			// Parsed like the other flag replies, so empty or non-boolean text throws.
			Boolean returnValue = Boolean.Parse(response);
			return returnValue;
		}
    }
}
