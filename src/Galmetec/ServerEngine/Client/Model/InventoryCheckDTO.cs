using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// Asks, and answers, which items a user has bound to a character.
    /// </summary>
    public class InventoryCheckDTO
    {
        public int UserId { get; set; }

        public string CharacterDefId { get; set; }

        public List<string> BindedItemDefIds { get; set; }
    }
}
