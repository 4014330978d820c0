// Stand-in for the Photon client library (ExitGames.Client.Photon): its Hashtable, the table that
// room, player and event data travel in. Written from the game's calls; see README.md.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// A dictionary of object keys and values whose indexer gives null for a missing key and whose
    /// enumerator yields DictionaryEntry items, as the scripts' foreach loops expect.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
            {
                yield return new DictionaryEntry(pair.Key, pair.Value);
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder("{");
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
            {
                if (text.Length > 1)
                {
                    text.Append(", ");
                }
                text.Append('(').Append(pair.Key == null ? "null" : pair.Key.GetType().Name).Append(')').Append(pair.Key)
                    .Append('=').Append('(').Append(pair.Value == null ? "null" : pair.Value.GetType().Name).Append(')').Append(pair.Value);
            }
            return text.Append('}').ToString();
        }
    }
}
