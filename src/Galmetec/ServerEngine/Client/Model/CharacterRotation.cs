using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// The characters free to play in the current rotation.
    /// </summary>
    public class CharacterRotation
    {
        public CharacterRotation()
        {
            Characters = new List<string>();
        }

        public List<string> Characters { get; set; }
    }
}
