/*
 * Exposes the currently active synergies as a list of synergy item and synergy pairs.
 */
using System.Collections.Generic;

namespace Assets._Inventory
{
    public interface ISynergable
    {
        List<KeyValuePair<SynergyItem, Synergy>> ActiveSynergies {get;}
    }
}
