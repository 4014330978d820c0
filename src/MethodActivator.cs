/*
 * Component that calls a given method after a delay and then destroys its own game object, acting
 * as a one-shot timer.
 */
using UnityEngine;
using System.Collections;

public class MethodActivator : MonoBehaviour
{

    public delegate void MethodToActivate();
    MethodToActivate method;

    public void SetMethodToActivate(MethodToActivate m, float time)
    {
        method = m;
        StartCoroutine(UseMethod(time));
    }

    IEnumerator UseMethod(float time)
    {
        yield return new WaitForSeconds(time);
        method();
        // Destroying the object right after the call makes each activator fire once; destroying it
        // earlier stops the coroutine, so the method is never called.
        Destroy(gameObject);
    }
}
