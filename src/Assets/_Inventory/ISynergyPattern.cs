/*
 * Describes a synergy pattern by its own id, a synergy item id, and a pair of ids forming the
 * pattern.
 */
using System.Collections.Generic;
using Assets._Common;

namespace Assets._Inventory
{
    public interface ISynergyPattern
    {
        Id Id { get; }

        Id SynergyItemId { get; }

        KeyValuePair<Id, Id> Pattern { get; }
    }
}
