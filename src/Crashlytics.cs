/*
 * Persistent singleton component whose Start and ForceCrash methods contain no statements.
 */
using UnityEngine;
using Matrix;

public class Crashlytics : PersistentSingleton<Crashlytics>
{
    private void Start()
    {
    }
  
    public void ForceCrash()
    {

    }
}
