namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// One stored version of the game's setup data, as JsonArchiveService's getters return it;
    /// nothing calls them, so no member is read.
    /// </summary>
    public class JsonArchive
    {
    }
}
