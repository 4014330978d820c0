/*
 * Fetches the current character rotation, sending an empty JSON object. An empty reply gives null.
 */
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    public class CharacterRotationService : BaseService
    {
        public CharacterRotation GetCurrentRotation()
        {
            return Receive<CharacterRotation>("characterRotation/CharacterRotation/GetCurrentRotation", new { });
        }
    }
}
