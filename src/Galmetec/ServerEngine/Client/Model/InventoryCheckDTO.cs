namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// The request and reply of HeadlessService.GetBindedItems; nothing calls it, so no member is
    /// read or written.
    /// </summary>
    public class InventoryCheckDTO
    {
    }
}
