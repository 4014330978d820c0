/// <summary>
/// Named debug watch values: construction registers them with DebugConsole, UnRegister removes them
/// by name, and WatchVar&lt;T&gt; adds typed access to the boxed value.
/// </summary>
public abstract class WatchVarBase
{
	public string Name { get; private set; }

    protected object _value = null;

	public WatchVarBase(string name)
	{
		Name = name;
		// Registration happens before the value overload assigns _value, so the console first sees
		// null.
		Register();
	}

    public WatchVarBase(string name, object val) : this(name)
    {
        _value = val;
    }

	public void Register()
	{
		DebugConsole.RegisterWatchVar(this);
	}

	public void UnRegister()
	{
		DebugConsole.UnRegisterWatchVar(Name);
	}

    public object ObjValue
    {
        get 
        {
            return _value;
        }
    }

    public override string ToString()
    {
        if (_value == null)
        {
            return "<null>";
        }
        return _value.ToString();
    }
}

public class WatchVar<T> : WatchVarBase
{
    public WatchVar(string name)
        : base(name)
	{
	}

	public WatchVar(string name, T val) : base(name, val)
	{
	}

	public T Value
	{
		// Unboxing a null _value for a value-type T throws.
		get { return (T)_value; }
		set { _value = value; }
	}
}
