using System;

namespace Galmetec.ServerEngine.Client.JsonFx
{
    /// <summary>
    /// The text is not JSON, or its values do not fit the requested type.
    /// </summary>
    public class JsonDeserializationException : FormatException
    {
        public JsonDeserializationException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
