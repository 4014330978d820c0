/*
 * Photon hashtable extensions: a ContainsKey alias, a shallow copy, and clearing of a nested
 * dictionary.
 */
using System.Collections;
using Assets._Network.Codes;

public static class ExtensionsHashtable
{
    public static bool Contains(this ExitGames.Client.Photon.Hashtable target, object key)
    {
        return target.ContainsKey(key);
    }

    public static ExitGames.Client.Photon.Hashtable CloneAsHashtable(this ExitGames.Client.Photon.Hashtable target)
    {
        ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable(target.Count);
        foreach (DictionaryEntry entry in target)
        {
            // Values are copied by reference, so nested collections stay shared with the source.
            hashtable[entry.Key] = entry.Value;
        }
        return hashtable;
    }

	public static void ClearCollection(this ExitGames.Client.Photon.Hashtable target, EntityProperty key)
	{
		// The key is the property's byte value, and null entries are skipped.
		IDictionary dictionary = (IDictionary)target[(byte)key];
		if (dictionary != null)
		{
			dictionary.Clear();
		}
	}

}
