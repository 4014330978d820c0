using System;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// One stored version of the game's setup data.
    /// </summary>
    public class JsonArchive
    {
        public int Id { get; set; }

        public string VersionSignature { get; set; }

        public string Json { get; set; }

        public DateTime CreatedAt { get; set; }
    }
}
