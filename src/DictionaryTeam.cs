/*
 * Holds one value per Team in an array indexed by the team's byte value, and a key counts as
 * present when its slot is non-null.
 */
using Assets._Client;

public class DictionaryTeam<T> where T : class
{
	private T[] tab = new T[TeamExtensions.TeamCount];

	public T this[Team pos] {
		get {
			return tab[(byte)pos];
		}
		set {
			tab[(byte)pos] = value;
		}
	}

	public bool ContainsKey(Team t)
	{
		return this[t] != null;
	}
}
