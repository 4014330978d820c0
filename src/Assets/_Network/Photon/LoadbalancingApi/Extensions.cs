using System;
using System.Collections;

namespace Assets._Network.Photon.LoadbalancingApi
{
    public static class Extensions
    {
        /// <summary>
        /// Copies every key, overwriting existing ones. A null source, or merging a dictionary into
        /// itself, does nothing.
        /// </summary>
        public static void Merge(this IDictionary target, IDictionary addHash)
        {
            if (addHash == null || target.Equals(addHash))
            {
                return;
            }

            foreach (var key in addHash.Keys)
            {
                target[key] = addHash[key];
            }
        }

        /// <summary>
        /// Merges keys of type string to target Hashtable.
        /// </summary>
        /// <remarks>
        /// Does not remove keys of target that are null in addHash.
        /// </remarks>
        public static void MergeStringKeys(this IDictionary target, IDictionary addHash)
        {
            if (addHash == null || target.Equals(addHash))
            {
                return;
            }

            foreach (var key in addHash.Keys)
            {
                // only merge keys of type string
                if (key is string)
                {
                    target[key] = addHash[key];
                }
            }
        }

        /// <summary>
        /// Returns new Hashtable containing all string-typed keys of the original.
        /// </summary>
        public static ExitGames.Client.Photon.Hashtable StripToStringKeys(this IDictionary original)
        {
            // Values are shared by reference, not cloned. Byte keys such as ActorProperties are
            // dropped.
            var target = new ExitGames.Client.Photon.Hashtable();
            foreach (var key in original.Keys)
            {
                // only merge keys of type string
                if (key is string)
                {
                    target[key] = original[key];
                }
            }

            return target;
        }

        public static void StripKeysWithNullValues(this IDictionary original)
        {
            // Keys are copied first, because removing while enumerating Keys throws
            // InvalidOperationException.
            object[] keys = new object[original.Count];
            original.Keys.CopyTo(keys, 0);
            foreach (object key in keys)
            {
                if (original[key] == null)
                {
                    original.Remove(key);
                }
            }
        }

        public static bool Contains(this int[] target, int nr)
        {
            // A null array counts as not containing the value, rather than throwing.
            if (target ==null)
            {
                return false;
            }

            foreach (int i in target)
            {
                if (i == nr)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
