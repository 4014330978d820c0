using System;

namespace Galmetec.ServerEngine.Client.JsonFx
{
    public delegate void WriteDelegate<T>(JsonWriter writer, T value);

    /// <summary>
    /// Without a DateTimeSerializer dates are written as ISO 8601 strings in UTC.
    /// </summary>
    public class JsonWriterSettings
    {
        public WriteDelegate<DateTime> DateTimeSerializer { get; set; }

        /// <summary>
        /// Callers set it false; the writer always writes compact JSON.
        /// </summary>
        public bool PrettyPrint { get; set; }
    }
}
