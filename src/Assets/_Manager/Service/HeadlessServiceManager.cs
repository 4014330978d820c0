/*
 * Calls HeadlessMatchService.StartMatch with blocking retries: up to MaxRetry attempts, returning
 * the first non-null Match. If every attempt returns null, the method returns null.
 */
using System.Threading;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Service;

namespace Assets._Manager.Service
{
    internal class HeadlessServiceManager
    {
        private const int MaxRetry = 10;
        private const int TimeoutBetweenRetry = 100;

        private readonly HeadlessMatchService _headlessMatchService;

        public HeadlessServiceManager(HeadlessMatchService service)
        {
            _headlessMatchService = service;
        }

        public Match ServiceMatchStart(Match match)
        {
            for (int i = 0; i < MaxRetry; i++)
            {
                var returnedMatchObject = _headlessMatchService.StartMatch(match);

                if (returnedMatchObject != null)
                {
                    return returnedMatchObject;
                }

                // The wait grows linearly: 0 ms after the first failure, then 100, 200 and so on
                // up to 900 ms. That totals about 4.5 s across all ten attempts. Thread.Sleep
                // blocks the calling thread for this whole time.
                Thread.Sleep(TimeoutBetweenRetry * i);
            }

            return null;
        }
    }
}
