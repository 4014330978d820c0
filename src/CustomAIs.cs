using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Assets;
using Assets._Controllable.BasicEntity;
using React;
using System.Reflection;

class CustomAIs
{
    public CustomReact customReactAndActions;
}

[System.Serializable]
public class CustomReact
{   //The heroes who use this custom AI
  public string name;
  public Reactable reactGraph;
}
public class Reactable : ScriptableObject
{
    [HideInInspector]
    public string json;

    public string[] behaviourTypes = new string[0];

    /// <summary>
    /// A method qualifies only if it is public, returns IEnumerator&lt;NodeResult&gt; unless
    /// ignoreReturnType is set, and either takes no parameters or carries ReactActionAttribute
    /// (inherited attributes count).
    /// </summary>
    public static bool CanBeUsedAsAction(MethodInfo methodInfo, bool ignoreReturnType) {
        if (!methodInfo.IsPublic)
        {
            return false;
        }
        if (!ignoreReturnType && methodInfo.ReturnType != typeof(System.Collections.Generic.IEnumerator<NodeResult>))
        {
            return false;
        }
        // Parameterless public methods need no attribute at all.
        if (methodInfo.GetParameters().Length != 0 && methodInfo.GetCustomAttributes(typeof(ReactActionAttribute), true).Length == 0)
        {
            return false;
        }
        return true;
    }
}

[System.Serializable]
public class CustomReactsInMode
{
    //The mode these AIs are used in
    public GameMode gameMode;

    //The custom AIs (and the heroes they use) available to be used in that mode!
    public CustomReact[] customReacts;
    public Reactable defaultReact;
}
