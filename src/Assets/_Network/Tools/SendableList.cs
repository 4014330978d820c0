/*
 * Keeps a list of items in a byte-keyed dictionary so the list can be sent as key/value
 * properties. Keys are meant to run densely from 0 to Count - 1: Add appends at key Count,
 * RemoveAt fills the hole with the last item, and UpdateProperties merges received entries into
 * the same dictionary.
 */
using Assets._Debug;
using System.Collections.Generic;

namespace Assets._Network.Tools {
    public class SendableList<T> : ISendableList<T> where T : class {
        public Dictionary<byte, object> internalDictionary;


        public SendableList() {
            internalDictionary = new Dictionary<byte, object>();
        }

        public void Add(T value) {
            if (internalDictionary.ContainsKey((byte) internalDictionary.Count)) {
                DebugManager.LogWarning("Duplicate key w SendableList !");
            }
            // With keys 0 and 2 and Count 2, this writes key 2 and replaces the item there.
            internalDictionary[(byte) internalDictionary.Count] = value;
        }

        public void Clear() {
            internalDictionary.Clear();
        }

        public byte Count {
            get { return (byte) internalDictionary.Count; }
        }

        public void RemoveAt(byte i) {
            var lastKey = (byte) (internalDictionary.Count - 1);
            // Moves the last item into slot i, so removing key 0 from keys 0, 1, 2 leaves item 2
            // at key 0 and drops key 2; order is not kept.
            internalDictionary[i] = internalDictionary[lastKey];
            internalDictionary.Remove(lastKey);
        }

        public T this[byte index] {
            get {
                if (internalDictionary.Count <= index)
                    return null;

                object result;
                if (internalDictionary.TryGetValue(index, out result))
                    return (T) result;
                return null;
            }
        }

        public void UpdateProperties(Dictionary<byte, object> properties) {
            foreach (var pair in properties) {
                // A null value deletes its key instead of storing null.
                if (pair.Value != null)
                    internalDictionary[pair.Key] = pair.Value;
                else
                if (internalDictionary.ContainsKey(pair.Key))
                    internalDictionary.Remove(pair.Key);
            }
        }

        public Dictionary<byte, object> InternalDictionary {
            get { return internalDictionary; }
        }
    }
}
