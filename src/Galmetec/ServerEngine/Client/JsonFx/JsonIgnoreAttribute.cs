using System;

namespace Galmetec.ServerEngine.Client.JsonFx
{
    /// <summary>
    /// The member is neither written nor read by JsonWriter and JsonReader.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class JsonIgnoreAttribute : Attribute
    {
    }
}
