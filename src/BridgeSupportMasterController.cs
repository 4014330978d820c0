using Assets._AI.Controller.BasicEntity;

using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.BasicEntity;
using UnityEngine;

/// <summary>
/// Binds to the BridgeSupport component and, in multiplayer, gives it an EntitySender with a 0.3
/// interval. It records the transform's position after base initialization.
/// </summary>
public class BridgeSupportMasterController : EntityMasterController {

    protected BridgeSupport bridgeSupport { get; set; }

    protected Vector3 startPosition;

    public override IEntityControllable Entity { get { return bridgeSupport; } }

    public override void Initialize(){
        bridgeSupport = GetEntityComponent<BridgeSupport>();

        if (Singleton<NetworkManager>.instance.isMultiplayer){
            // The sender is attached before base.Initialize runs.
            bridgeSupport.Sender = new EntitySender(bridgeSupport, .3f);
        }

        base.Initialize();
        startPosition = trans.position;
    }

}
