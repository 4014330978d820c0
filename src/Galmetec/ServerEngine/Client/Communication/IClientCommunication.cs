using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Communication
{
    /// <summary>
    /// One request to the backend: SetUrl names the endpoint, SendAndRecive posts the JSON body and
    /// returns the reply's text. A failure throws a ServiceException.
    /// </summary>
    public interface IClientCommunication
    {
        void SetUrl(string url);

        string SendAndRecive(string data, IDictionary<string, string> headers = null);
    }
}
