/*
 * Polls every 0.1 seconds in a coroutine started in Awake: it checks for session errors, runs one
 * pending async callback on the main thread, and every checkInterval minutes asks ServiceManager
 * to check the session. AddTask queues requests, or answers them at once with a null result when
 * services are marked crashed.
 */
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Threading;
using System.Collections;
using UnityEngine;

public class ServiceCallbackManager : MonoBehaviour
{
    /// <summary>
    /// Minutes between session checks, compared with the stopwatch's TotalMinutes.
    /// </summary>
    public const int checkInterval = 3;

    private AsyncCallManager asyncCallManager;
    private float waitInterval;
    private WaitForSeconds wait;
    private System.Diagnostics.Stopwatch timer;

    #region Unity

    private void Awake()
    {
        waitInterval = 0.1f;
        wait = new WaitForSeconds(waitInterval);

        asyncCallManager = new AsyncCallManager();

        timer = new System.Diagnostics.Stopwatch();
        timer.Start();

        StartCoroutine(ProcessTasks());
    }

    private IEnumerator ProcessTasks()
    {
        while (true)
        {
            if (PlayerAccount.IsLoggedIn)
                SessionHelper.CheckSessionError();


            try
            {
                // Callback exceptions are logged so one failing callback does not end the loop.
                asyncCallManager.RunNextCallback();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e.ToString());
            }


            if (timer.Elapsed.TotalMinutes > checkInterval)
            {
                timer.Reset();
                timer.Start();

                if (PlayerAccount.IsLoggedIn)
                    ServiceManager.instance.CheckSession();
            }

            yield return wait;
        }
    }

    #endregion

    #region Methods

    public void AddTask(AsyncTask task)
    {
        if (ServiceManager.ServiceCrash)
        {
            Debug.LogError("You are offline, can't send request");
            // Callers receive a null result and treat it as a failed request.
            task.Callback(null, new AsyncTask());
            return;
        }

        AsyncCallManager.AddTask(task);
    }

    #endregion

    #region Properties

    public AsyncCallManager AsyncCallManager
    {
        get { return asyncCallManager; }
    }

    #endregion
}
