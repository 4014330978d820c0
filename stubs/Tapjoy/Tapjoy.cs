// Stand-in for the Tapjoy offer-wall SDK, as src/TapJoyManager.cs uses it. No offer service is here:
// nothing connects, so neither connection event is raised and no offer is shown or rewarded.
#pragma warning disable CS0067 // no connection is ever made or refused
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
    }
}
