/*
 * Wraps a SendableList and records in modified each byte-indexed slot that changed since the cache
 * was last emptied, so only those slots need sending. A null entry marks a slot that is now empty.
 * Reads and UpdateProperties pass straight through to the wrapped list without touching the cache.
 */
using System;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Manager;

namespace Assets._Network.Tools
{
    public class ListSender<T> : ISendableList<T> where T : class
    {
        private readonly SendableList<T> list;

        //cache changes
        public Dictionary<byte, object> modified;

        public ListSender(SendableList<T> list)
        {
            this.list = list;
            modified = new Dictionary<byte, object>();
        }

        public void Add(T value)
        {
            // The current Count is the index the new item takes, so the cache key is taken before
            // the add.
            modified[list.Count] = value;
            list.Add(value);
        }

        public void Clear()
        {
            // Every occupied slot is recorded as null before clearing, because the keys are gone
            // afterwards.
            foreach (var pair in list.internalDictionary)
            {
                modified[pair.Key] = null;
            }

            list.Clear();
        }

        public byte Count
        {
            get { return list.Count; }
        }

        public void RemoveAt(byte i)
        {
            list.RemoveAt(i);

            // After the removal, the slot at i holds the item that moved down, unless i was the
            // last slot. The old last slot is then marked empty. Example: removing index 1 from 3
            // items records modified[1] as the new list[1] and modified[2] as null.
            if (i != list.Count)
            {
                modified[i] = list[i];
            }

            modified[list.Count] = null;
        }

        public T this[byte index]
        {
            get { return list[index]; }
        }

        public void UpdateProperties(Dictionary<byte, object> properties)
        {
            list.UpdateProperties(properties);
        }

        public Dictionary<byte, object> InternalDictionary
        {
            get { return list.internalDictionary; }
        }
    }
}
