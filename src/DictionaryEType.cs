/*
 * Fixed array indexed by EType's integer value; ContainsKey is true when that entry is non-null.
 */
using Assets._Client;

public class DictionaryEType<T> where T :class
{
    private T[] tab = new T[TeamExtensions.EtypeCount];
    public DictionaryEType() {
    }

    public T this[Assets._Controllable.BasicEntity.EType pos] {
        get { return tab[(int)pos]; }
        set { tab[(int)pos] = value; }
    }

    public bool ContainsKey(Assets._Controllable.BasicEntity.EType t) {
        return this[t] != null;
    }

}
