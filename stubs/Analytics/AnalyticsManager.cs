// Stand-in for the analytics plug-in layer that src/ConsoleCommands.cs reaches through
// AnalyticsManager.instance: the Google Universal Analytics client (Gua) and GameAnalytics custom
// events. Analytics services are not rebuilt: this answers as a device with no analytics, whose client
// has no id, that sends no referrer and drops every event.
public class AnalyticsManager
{
    public class GoogleUniversalAnalytics
    {
        public string clientID = string.Empty;
    }

    public static readonly AnalyticsManager instance = new AnalyticsManager();

    public readonly GoogleUniversalAnalytics Gua = new GoogleUniversalAnalytics();

    public string LastReferrerSend { get; private set; }

    public string ReferrerInfo { get { return string.Empty; } }

    public void SendReferrer(string referrer) { }

    public void SendCustomGameAnalyticsEvent(string eventName, float value) { }
}
