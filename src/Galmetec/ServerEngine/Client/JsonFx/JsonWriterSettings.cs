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
        /// One member or element a line, indented by a tab a level.
        /// </summary>
        public bool PrettyPrint { get; set; }
    }
}
