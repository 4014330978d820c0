/*
 * Serializable respawn timing values, with a static slot for the active instance.
 */
using System;
using UnityEngine;

[Serializable]
public class RespawnSettings
{
    public static RespawnSettings currentInstance;
    public float respIncPerDeath = 0.333f;
    public float respIncPerSecond = 0.017f;
    public float respawnTimeLimit = 15;
    public float startRespawnInterval = 5f;
}
