/// <summary>
/// Parameterless predicate that reports whether a minimap effect is currently active.
/// </summary>
public delegate bool MinimapEffectActiveCheck();
