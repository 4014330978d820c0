/*
 * Tracks whether the Tapjoy SDK has connected. Handlers are attached in Start and detached on
 * disable. Success sets isConnected, while failure only logs and leaves the flag unchanged.
 */
using TapjoyUnity;
using UnityEngine;

public class TapJoyManager : PersistentSingleton<TapJoyManager>
{

    public bool isConnected = false;
	void Start ()
	{
	    Tapjoy.OnConnectSuccess += HandleConnectSuccess;
	    Tapjoy.OnConnectFailure += HandleConnectFailure;
	}

    private void OnDisable()
    {
        Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
        Tapjoy.OnConnectFailure -= HandleConnectFailure;
    }

    public void HandleConnectSuccess()
    {
        Debug.Log("TapJoy: Handle Connect Success");
        isConnected = true;
    }

    public void HandleConnectFailure()
    {
        Debug.Log("TapJoy: Handle Connect Failure");
    }
}
