/*
 * Bundles the settings for a match. Setup publishes each sub-settings object through its class's
 * static currentInstance, then stores a copy of the bundle in InGameSettings.currentInstance.
 */
using System;
using Assets._Controllable._EntityPreferences;
using Assets._Inventory;

[Serializable]
public class InGameSettings
{
    public static InGameSettings currentInstance;

    public GameMode gameMode;

    public LevelSettings levelSettings;
    public InventorySettings inventorySettings;
    public RespawnSettings respawnSettings;

    public float playersStartLockTime;

    public InGameSettings()
    {
    }

    /// <summary>
    /// This copy is shallow. InventorySettings is a class, so the copy and the source hold the same
    /// InventorySettings object.
    /// </summary>
    public InGameSettings(InGameSettings toCopy)
    {
        gameMode = toCopy.gameMode;

        levelSettings = toCopy.levelSettings;
        inventorySettings = toCopy.inventorySettings;
        respawnSettings = toCopy.respawnSettings;

        playersStartLockTime = toCopy.playersStartLockTime;
    }

    public void Setup()
    {
        RespawnSettings.currentInstance = respawnSettings;
        LevelSettings.currentInstance = levelSettings;
        InventorySettings.currentInstance = inventorySettings;

        // currentInstance is a new object, so later changes to this instance's fields do not reach
        // it.
        currentInstance = new InGameSettings(this);
    }
}
