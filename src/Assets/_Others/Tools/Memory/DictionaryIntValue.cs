using System.Collections.Generic;

namespace Assets._Others.Tools.Memory
{
    /// <summary>
    /// A count per key, as the memory probes sum it.
    /// </summary>
    public class DictionaryIntValue<TKey> : Dictionary<TKey, int>
    {
    }
}
