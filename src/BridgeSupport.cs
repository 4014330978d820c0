using Assets._Controllable.BasicEntity;
using UnityEngine;

/// <summary>
/// Entity that only heroes can target and that takes damage only from plain hits. A hit carrying a
/// Skill returns 0 without reaching the base class.
/// </summary>
public class BridgeSupport : Entity, IBridgeSupportControllable {
    public EntityInitValues initData;

    public override void Awake()
    {
        base.Awake();
        // Set after base.Awake, so this value replaces whatever the base assigns.
        EntityType = EType.BridgeSupport;
    }

    public override bool IsTargetableBy(IEntityControllable attacker){
        return attacker.EntityType == EType.Hero && base.IsTargetableBy(attacker);
    }

    public override float ReceiveHit( float dmg, IAttackerControllable attacker, Skill skill){
        if (skill != null){
            return 0;
        }else{
            return base.ReceiveHit(dmg, attacker, null);
        }
    }
}
