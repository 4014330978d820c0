/*
 * Estimates network quality from the server timestamps of incoming packets and reports changes
 * through events. UpdateStats is meant to be called for each received packet: it records one-way
 * lag samples and, every 30 samples, recomputes mean Lag, Jitter, Status and a target
 * interpolation delay. Between batches it nudges NetworkManager.InterpolationTimeLagInMilliseconds
 * toward that target. Update is meant to run every frame: it degrades Status when packets stop
 * arriving and tracks Application.internetReachability. Both methods share the last-packet time
 * and write Status through a setter that raises StatusChanged only on a real change.
 */
using System.Linq;
using UnityEngine;

namespace Assets._Network.Tools
{
    using Codes;
    using Photon;

    [System.Serializable]
    public class ConnectionQualityAssesment
    {
        /// <summary>
        /// Listeners get the new status first and the previous one second.
        /// </summary>
        public delegate void StatusChangedEvent(ConnectionQuality status, ConnectionQuality prevStatus);

        public delegate void ConnectionChangedEvent(NetworkReachability networkType, NetworkReachability prevNetworkType);

        /// <summary>
        /// Both timeouts are in seconds and are multiplied by 1000 wherever they are compared with
        /// millisecond values, both for packet silence and for mean lag.
        /// </summary>
        private const int DisconnectWarningTimeoutInSeconds = 2;
        private const int FinalDisconnectTimeoutInSeconds = 60;

        /// <summary>
        /// Mean lag in milliseconds at or below which the status is Excellent; above
        /// GoodLatencyThreshold, or with jitter above 60, it is Weak.
        /// </summary>
        private const int ExcellentLatencyThreshold = 50;
        private const int GoodLatencyThreshold = 160;

        /// <summary>
        /// Samples of the current 30-sample batch; the running sum and count beside it give the
        /// mean without another pass.
        /// </summary>
        private readonly System.Collections.Generic.List<int> _measurementsInLastSession = new System.Collections.Generic.List<int>();
        private int _totalLagInLastSession;
        private int _measurementsCountInLastSession;
        private double _lastPacketLocalTime;

        private ConnectionQuality _status;
        private NetworkReachability _networkType;

        public PhotonGame photonInstance;

        public ConnectionQualityAssesment()
        {
            Lag = 0;
            Jitter = 0;

            // Starting at Disconnected means the first evaluated status that differs raises
            // StatusChanged.
            _status = ConnectionQuality.Disconnected;
        }

        public event StatusChangedEvent StatusChanged;
        public event ConnectionChangedEvent ConnectionChanged;
        /// <summary>
        /// Target delay set at the end of each batch; until the first batch it equals the current
        /// interpolation lag, so no nudging happens.
        /// </summary>
        private int newInterpolationLag = NetworkManager.InterpolationTimeLagInMilliseconds;

        public void Update()
        {

            var timeFromLastNetPacketInMs = (int)((NetworkManager.CurrentTime - _lastPacketLocalTime) * 1000);
            if (timeFromLastNetPacketInMs > FinalDisconnectTimeoutInSeconds * 1000)
            {
                // Returning here skips the reachability check while the link counts as lost.
                Status = ConnectionQuality.Disconnected;
                return;
            }

            if (timeFromLastNetPacketInMs > DisconnectWarningTimeoutInSeconds * 1000)
            {
                // Update never raises the status back up; only the next completed batch in
                // UpdateStats does.
                Status = ConnectionQuality.Interrupted;
            }

            // Assigning through the property raises ConnectionChanged with the old and new
            // reachability.
            if (Application.internetReachability != NetworkType)
            {
                NetworkType = Application.internetReachability;
            }

        }

        private int lastUpdateFrameCount = 0;

        public void UpdateStats(int lastPacketServerTime)
        {
            // The timestamp is refreshed before the same-frame check, so every packet resets the
            // silence timeout even though only the first one per frame is sampled.
            _lastPacketLocalTime = NetworkManager.CurrentTime;

            if (lastUpdateFrameCount == Time.frameCount)
                return;
            lastUpdateFrameCount = Time.frameCount;

            var serverTimeInMs = NetworkManager.instance.ServerTimeInMilliSeconds;

            // One-way lag is the server clock now minus the packet's server send time; negative
            // values mean the clocks disagree and the sample is dropped.
            var lag = serverTimeInMs - lastPacketServerTime;
            if (lag < 0)
            {
                return;
            }

            _measurementsInLastSession.Add(lag);
            _totalLagInLastSession += lag;
            _measurementsCountInLastSession++;

            // Hysteresis: with the target at 150 and the current delay at 100, 150 > 118 raises
            // the delay by 32 to 132; then neither 150 > 150 nor 190 < 132 holds, so it stays.
            // Lowering needs the target 40 ms below the current delay and then takes 24 ms off.
            if (newInterpolationLag > NetworkManager.InterpolationTimeLagInMilliseconds + 2 * 9)
            {
                if (!NetworkManager.forceLerp)
                {
                    NetworkManager.InterpolationTimeLagInMilliseconds += 2 * 16;
                }
            }
            else if (newInterpolationLag + 5 * 8 < NetworkManager.InterpolationTimeLagInMilliseconds && !NetworkManager.forceLerp)
            {
                NetworkManager.InterpolationTimeLagInMilliseconds -= 3 * 8;
            }

            // Lag, Jitter and Status are only recomputed once 30 samples have gathered.
            if (_measurementsCountInLastSession < 30)
                return;


                // Integer division, so a sum of 2999 over 30 samples gives a mean of 99.
                var mean = _totalLagInLastSession / _measurementsCountInLastSession;

                
                int sigmaSquared;
                try
                {
                    // Enumerable.Sum on int is checked, so a large spread throws
                    // OverflowException; the catch then uses 1000000, which makes the jitter high
                    // enough to rate the link Weak.
                    sigmaSquared = _measurementsInLastSession.Select(i => i - mean).Select(verg => verg * verg).Sum();

                }
                catch (System.Exception)
                {

                    sigmaSquared = 1000000;
                }

                Lag = mean;
                // Population standard deviation: a squared sum of 12000 over 30 samples gives
                // sqrt(400) = 20.
                Jitter = (int)Mathf.Sqrt((float)sigmaSquared / (float)_measurementsCountInLastSession);



            if (Lag > FinalDisconnectTimeoutInSeconds * 1000)
            {
                Status = ConnectionQuality.Disconnected;
            }
            else if (Lag > DisconnectWarningTimeoutInSeconds * 1000)
            {
                Status = ConnectionQuality.Interrupted;
            }
            else if (Lag > GoodLatencyThreshold || Jitter > 60)
            {
                Status = ConnectionQuality.Weak;
            }
            else if (Lag > ExcellentLatencyThreshold)
            {
                Status = ConnectionQuality.Good;
            }
            else
            {
                Status = ConnectionQuality.Excellent;
            }


            // Target delay is 100 plus lag plus jitter, kept between 67 and 800; lag 40 and jitter
            // 10 give 150.
            newInterpolationLag = Mathf.Clamp(100 + Lag + Jitter, 67, 800);

            // Clearing starts the next 30-sample batch from empty.
            _totalLagInLastSession = 0;
            _measurementsCountInLastSession = 0;
            _measurementsInLastSession.Clear();
        }

        #region Lag : int

        private int _lag = 0;
        public int Lag
        {
            // While no batch has set a lag, half of Photon's measured round-trip time stands in
            // for one-way lag.
            get { return _lag != 0 ? _lag : photonInstance != null ? photonInstance.loadBalancingPeer.RoundTripTime / 2 : 0; }
            private set { _lag = value; }
        }

        #endregion

        #region Jitter : int

        private int _jitter = 0;
        public int Jitter
        {
            // Likewise falls back to Photon's round-trip variance until a batch sets a jitter
            // value.
            get { return _jitter != 0 ? _jitter : photonInstance != null ? photonInstance.loadBalancingPeer.RoundTripTimeVariance : 0; }
            private set { _jitter = value; }
        }

        #endregion

        #region Status : Codes.ConnectionQuality

        public ConnectionQuality Status
        {
            get { return _status; }
            private set
            {
                // Repeated assignments of the same value raise no event.
                if (_status != value)
                {
                    var prevStatus = _status;
                    _status = value;
                    OnStatusChanged(_status, prevStatus);
                }
                else
                {
                    _status = value;
                }
            }
        }

        protected virtual void OnStatusChanged(ConnectionQuality status, ConnectionQuality prevStatus)
        {
            if (StatusChanged != null)
            {
                StatusChanged(status, prevStatus);
            }
        }

        #endregion

        #region NetworkType : UnityEngine.NetworkReachability

        public NetworkReachability NetworkType
        {
            get { return _networkType; }
            set
            {
                if (_networkType != value)
                {
                    var prevNetworkType = _networkType;
                    _networkType = value;
                    OnNetworkTypeChanged(_networkType, prevNetworkType);
                    _networkType = value;
                }
            }
        }

        protected virtual void OnNetworkTypeChanged(NetworkReachability networkType, NetworkReachability prevNetworkType)
        {
            if (ConnectionChanged != null)
                ConnectionChanged(networkType, prevNetworkType);
        }

        #endregion

        /// <summary>
        /// The middle figure is the interpolation delay in excess of the current lag; each value is
        /// zero-padded to three digits.
        /// </summary>
        public string Stats { get { return string.Format("lag/lerp/jitter: {0:000}/{1:000}/{2:000}", Lag, NetworkManager.InterpolationTimeLagInMilliseconds - Lag, Jitter); } }

        #region Buffer : BufferState

        public BufferState Buffer { get; set; }

        #endregion
    }
}
