namespace Assets._Network
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Codes;

    using Hashtable = ExitGames.Client.Photon.Hashtable;

    /// <summary>
    /// The entity properties that travel in one EntityProperty event (or one replay record): a table
    /// per entity, the server time the packet was made at, whether it holds every entity (a full
    /// sync) and, in a replay, the bundles' data. Tables added for an entity already in the packet
    /// are merged into it. Enumerating yields each entity's table stamped with the packet's time
    /// under EntityProperty.Time, the order a slave queues properties in.
    /// </summary>
    public class PropertiesPacket : IEnumerable<Hashtable>
    {
        private const byte TimeKey = 0, AllEntitiesKey = 1, BundleKey = 2, EntitiesKey = 3;

        private readonly List<Hashtable> entities = new List<Hashtable>();
        private readonly Dictionary<int, Hashtable> entitiesById = new Dictionary<int, Hashtable>();

        public int lastSendTime;

        public Hashtable bundleData;

        public PropertiesPacket()
        {
        }

        /// <summary>
        /// Reads a packet from what GetAllData wrote.
        /// </summary>
        public PropertiesPacket(Hashtable data)
        {
            ServerTime = (int)data[TimeKey];
            ContainsAllEntities = data[AllEntitiesKey] is bool && (bool)data[AllEntitiesKey];
            bundleData = data[BundleKey] as Hashtable;
            var tables = data[EntitiesKey] as Hashtable[];
            if (tables != null)
            {
                entities.AddRange(tables);
            }
        }

        public int ServerTime { get; set; }

        public bool ContainsAllEntities { get; set; }

        /// <summary>
        /// True once a table was added as reliable; such a packet goes on the reliable channel.
        /// </summary>
        public bool Reliable { get; private set; }

        /// <summary>
        /// The reliable channel for a reliable packet, else the unreliable one.
        /// </summary>
        public byte Channel
        {
            get { return Reliable ? NetworkManager.Channel.Reliable : NetworkManager.Channel.Unreliable; }
        }

        public bool SomethingToSend
        {
            get { return entities.Count > 0 || bundleData != null; }
        }

        /// <summary>
        /// Copies an entity's table (which must hold its EntityProperty.ID) into the packet, keys as
        /// bytes; reliable marks it with EntityProperty.Reliable.
        /// </summary>
        public void AddData(Hashtable data, bool reliable = false)
        {
            var copy = new Hashtable(data.Count + 1);
            foreach (KeyValuePair<object, object> entry in (Dictionary<object, object>)data)
            {
                copy[entry.Key is Enum ? Convert.ToByte(entry.Key) : entry.Key] = entry.Value;
            }
            if (reliable)
            {
                copy[(byte)EntityProperty.Reliable] = true;
                Reliable = true;
            }

            int id = (int)copy[(byte)EntityProperty.ID];
            Hashtable existing;
            if (!entitiesById.TryGetValue(id, out existing))
            {
                entitiesById[id] = copy;
                entities.Add(copy);
                return;
            }
            foreach (KeyValuePair<object, object> entry in (Dictionary<object, object>)copy)
            {
                existing[entry.Key] = entry.Value;
            }
        }

        public Hashtable GetAllData(int serverTime)
        {
            ServerTime = serverTime;
            var data = new Hashtable
            {
                { TimeKey, serverTime },
                { AllEntitiesKey, ContainsAllEntities },
                { EntitiesKey, entities.ToArray() }
            };
            if (bundleData != null)
            {
                data[BundleKey] = bundleData;
            }
            return data;
        }

        public void Clear()
        {
            entities.Clear();
            entitiesById.Clear();
            bundleData = null;
            ContainsAllEntities = false;
            Reliable = false;
        }

        public IEnumerator<Hashtable> GetEnumerator()
        {
            foreach (Hashtable entity in entities)
            {
                entity[(byte)EntityProperty.Time] = ServerTime;
                yield return entity;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
