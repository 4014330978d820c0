/// <summary>
/// Three threading choices for graph updates; UnityThread is the zero default.
/// </summary>
public enum GraphUpdateThreading
{
    UnityThread,
    SeparateThread,
    SeparateAndUnityInit
}
