namespace Galmetec.ServerEngine.Client.Communication
{
    /// <summary>
    /// Base address of the backend, ending with a slash; services append "area/Controller/Method".
    /// An injected address (from the content server's messages) wins over the stage's own.
    /// </summary>
    public static class ServiceSettings
    {
        private const string ProductionUrl = "https://server.example:8082/";
        private const string DevelopmentUrl = "https://server-dev.example:8082/";

        public static Stage Stage { get; set; }

        public static string InjectedUrl { get; set; }

        public static string URL
        {
            get
            {
                string injected = InjectedUrl;
                if (!string.IsNullOrEmpty(injected))
                {
                    injected = injected.Trim();
                    return injected.EndsWith("/") ? injected : injected + "/";
                }
                return Stage == Stage.PRODUCTION ? ProductionUrl : DevelopmentUrl;
            }
        }
    }
}
