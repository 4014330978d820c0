/// <summary>
/// General callback with no parameters and no return value.
/// </summary>
public delegate void OnVoidDelegate();
