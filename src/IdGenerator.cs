using UnityEngine;

/// <summary>
/// Builds a device id from what the device reports about itself.
/// </summary>
public class IdGenerator
{
    public string GenerateId(RuntimePlatform platform, string graphicsVendorId)
    {
        return platform + "-" + graphicsVendorId;
    }
}
