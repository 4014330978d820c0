using System.Collections;
using Assets._Controller.Dispatcher;
using Assets._Controllable.BasicEntity;

namespace Assets._Network.Codes
{
    /// <summary>
    /// Byte keys of a property bundle; their order has to match the peer's.
    /// </summary>
    public enum BundleProperty : byte
    {
        ID,          // Id of this property
        /// <summary>
        /// Meant to equal the timestamp in the matching matchmaker notification.
        /// </summary>
        Time,        // created/send at this time (should be equal to timestamp in matchmaker notification)
        Data,        // Hashtable - property.data will be sent

        LastTarget,  // BasicEntity - TargetId
        EastTeamStage, // int (current team stage that we are killing)
        WestTeamStage,
        BountyStart,   // Vector3 (initial position of bounty target camp)
        TargetCamp,    // Vector3
        SpawnName,    // string - name of spawns that we are currently attacking
        BountyKiller,  // Player - that is currently killing a target
        IsBountyHuntOn, // bool - TRUE when bounty mode is enabled on soconomy map
        EastTicketsCount, // int - singleton ticket counting
        WestTicketsCount, // int - singleton ticket counting
        WaveId,  // int - current wave id that is waiting to spawn. PROBABLY you will not need that
        EastTeamKillPoints, //int - coop kill points counter
        WestTeamKillPoints, //int - coop kill points counter
        GlobalRespawnTimeLeft, // float - time left to spawning next respawn camp
        /// <summary>
        /// Sent every time, even when unchanged, because the server fires only one event for it.
        /// </summary>
        ActivatorChange, // ActivatorChangeInfo - SEND EVERY TIME becouse only one event will be fired on server

        /// <summary>
        /// These may be null when no player holds the flag.
        /// </summary>
        EastFlagOwner, // Player || null - east flag owner
        WestFlagOwner, // Player || null - west flag owner
        EastFlagCaptureCount, // int - east flag capture count
        WestFlagCaptureCount, // int - west flag capture count
		EastFlagPickupProgress, // float - east flag pickup progress
		WestFlagPickupProgress, // float - west flag pickup progress
		NeutralFlagPickupProgress, // float - neutral flag pickup progress
		NeutralFlagOwner, // Player || null - neutral flag owner
		NeutralFlagVisible, // bool - if neutral flag is visible, available to take

        PlatformState, // bool - changed when one team get on platform

    }
}
