using System;
using System.Collections.Generic;
using System.Text;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.JsonFx;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// The request every service method makes: a fresh communication instance, the URL
    /// ServiceSettings.URL + "area/Controller/Method", one JSON object written from the request
    /// (an anonymous object names each field after its variable), and the reply read back. An empty
    /// reply reads as null; a reply that is not the expected boolean, number or JSON throws a
    /// FormatException.
    /// </summary>
    public abstract class BaseService
    {
        protected JsonWriterSettings jsonWriterSettings;

        protected BaseService()
        {
            jsonWriterSettings = new JsonWriterSettings();
            // Dates go out as \/Date(ms)\/, milliseconds since 1970-01-01 UTC, like the other
            // services.
            jsonWriterSettings.DateTimeSerializer = delegate(JsonWriter x, DateTime value) {
                DateTime offset = new DateTime(1970, 1, 1, 0, 0, 0);
                TimeSpan span = new TimeSpan(value.ToUniversalTime().Ticks - offset.Ticks);
                long timestamp = (long)span.TotalMilliseconds;
                x.Write(@"\/Date(" + timestamp + @")\/");
            };
        }

        protected string Send(string path, object request)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + path);

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(request);

            return communication.SendAndRecive(sb.ToString());
        }

        protected T Receive<T>(string path, object request) where T : class
        {
            string response = Send(path, request);
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            JsonReader reader = new JsonReader(response);
            return (T)reader.Deserialize(typeof(T));
        }

        protected List<T> ReceiveList<T>(string path, object request)
        {
            string response = Send(path, request);
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            JsonReader reader = new JsonReader(response);
            T[] items = (T[])reader.Deserialize(typeof(List<T>));
            return new List<T>(items);
        }

        protected bool ReceiveBool(string path, object request)
        {
            return Boolean.Parse(Send(path, request));
        }

        protected int ReceiveInt(string path, object request)
        {
            return Int32.Parse(Send(path, request));
        }
    }
}
