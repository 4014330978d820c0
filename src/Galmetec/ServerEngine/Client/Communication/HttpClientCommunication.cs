/*
 * Turns one request body into the server's reply text, or into a ServiceException carrying a
 * TaskErrorCodeEnum. SetUrl must come first; without a url the send fails at once with
 * InvalidParameters. The session token lives in CommunicationManager, so every instance sends the
 * latest one and any reply may replace it. Transport failures and non-success statuses are both
 * mapped to error codes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Galmetec.ServerEngine.Client.Threading;

namespace Galmetec.ServerEngine.Client.Communication
{
    /// <summary>
    /// Posts the JSON body over HTTP(S) and blocks until the reply comes; meant to run on a task's
    /// worker thread. The session header goes out with every request and is renewed from replies.
    /// </summary>
    public class HttpClientCommunication : IClientCommunication
    {
        public const string SessionHeader = "Session";

        /// <summary>
        /// Static, so one client serves every instance. When the 30-second timeout runs out it
        /// throws an OperationCanceledException, which is reported below as ServerNotAvailable.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private string url;

        public void SetUrl(string url)
        {
            this.url = url;
        }

        public string SendAndRecive(string data, IDictionary<string, string> headers = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ServiceException(TaskErrorCodeEnum.InvalidParameters, "No url set");
            }

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            // A null body is sent as empty content rather than failing.
            request.Content = new StringContent(data ?? string.Empty, Encoding.UTF8, "application/json");

            string session = CommunicationManager.SessionToken;
            if (!string.IsNullOrEmpty(session))
            {
                request.Headers.Add(SessionHeader, session);
            }

            HttpResponseMessage response;
            string text;
            try
            {
                response = client.Send(request);
                text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (HttpRequestException e)
            {
                throw new ServiceException(TaskErrorCodeEnum.NoInternetConnection, url + ": " + e.Message, e);
            }
            catch (OperationCanceledException e)
            {
                throw new ServiceException(TaskErrorCodeEnum.ServerNotAvailable, url + ": timed out", e);
            }

            IEnumerable<string> renewed;
            // The session is renewed before the status is checked, so a failed reply can still
            // replace it. With several header values, each overwrites the previous one and the
            // last wins.
            if (response.Headers.TryGetValues(SessionHeader, out renewed))
            {
                foreach (string value in renewed)
                {
                    CommunicationManager.SessionToken = value;
                }
            }

            if (response.IsSuccessStatusCode)
            {
                return text;
            }

            // The message carries the numeric status and the reply body, e.g. "…: 400 " followed
            // by the body.
            throw new ServiceException(ErrorCodeOf(response.StatusCode), url + ": " + (int)response.StatusCode + " " + text);
        }

        private static TaskErrorCodeEnum ErrorCodeOf(HttpStatusCode status)
        {
            switch (status)
            {
                case HttpStatusCode.BadRequest:
                    return TaskErrorCodeEnum.InvalidParameters;
                case HttpStatusCode.Unauthorized:
                    // Mapping a 401 also reports the session error, so callers need not do it
                    // again.
                    SessionHelper.ReportSessionError();
                    return TaskErrorCodeEnum.BadSession;
                case HttpStatusCode.UpgradeRequired:
                    return TaskErrorCodeEnum.UpdateRequired;
                case HttpStatusCode.NotFound:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                    return TaskErrorCodeEnum.ServerNotAvailable;
                // Any other status, such as 500, becomes UnknownError.
                default:
                    return TaskErrorCodeEnum.UnknownError;
            }
        }
    }
}
