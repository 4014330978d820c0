/*
 * Converts a serializable entry of three item names into a SynergyPattern of Ids. The first name
 * becomes SynergyItemId, and Pattern pairs the second name (key) with the result name (value). The
 * caller passes an index, which becomes part of the pattern's own Id.
 */
using System;
using System.Collections.Generic;
using Assets._Common;
using UnityEngine;

namespace Assets._Inventory
{
    [Serializable]
    public class SynergyData
    {
        public string synergyItem1;
        public string synergyItem2;
        public string synergyResultItem;

        public SynergyPattern TranslateToSynergyPattern(int index)
        {
            // The index is appended as text, so first item "item" with index 2 gives the Id
            // "item2". This separates entries that share a first item.
            var patternId = new Id(this.synergyItem1 + index);

            var pair  =  new KeyValuePair<Id, Id>(new Id(this.synergyItem2), new Id(this.synergyResultItem));
            
            SynergyPattern result = new SynergyPattern(patternId, new Id(this.synergyItem1), pair);
            Debug.Log("Translate to synergy pattern: " + pair.Key + " val: " + pair.Value);
            return result;
        }
    }

    [Serializable]
    public class SynergyPattern : ISynergyPattern
    {
        [Obsolete("Use second constructor")]
        public SynergyPattern()
        {
            // Leaves Id and SynergyItemId at their defaults and gives Pattern a default pair.
            this.Pattern = new KeyValuePair<Id, Id>();
        }

        public SynergyPattern(Id id, Id synergyItemId, KeyValuePair<Id, Id> pattern)
        {
            this.Id = id;
            this.SynergyItemId = synergyItemId;
            this.Pattern = pattern;
        }

        /// <summary>
        /// The setters are private, so the values are fixed once the second constructor runs.
        /// </summary>
        public Id Id { get; private set; }

        public Id SynergyItemId { get; private set; }

        public KeyValuePair<Id, Id> Pattern { get; private set; }
    }
}
