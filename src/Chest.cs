using Assets._Controllable._EntityPreferences;
using UnityEngine;

using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controller;

using _GUI;
using _GUI._Daikon.HUD;
using Assets._Manager;
using Assets.game;

/// <summary>
/// Hero-targetable "intel" entity. When a hit deals damage, a local player on a different team from
/// the attacker gets a HUD warning. When a hero kills it, that hero receives careBoost and the
/// "Enemy intel" effect stack, and a steal message is posted. careBoost is built in Initialize and
/// only gets its icon when an entity data package arrives, so Initialize must come first.
/// </summary>
public class Chest : Entity, IChestControllable {

    EntityBoost careBoost;

    public override void Awake()    {
        base.Awake();
        EntityType = EType.Chest;
    }

    public override void Initialize(IEntityController controller, EntityInitValues initValues, Team team, int entityId){
        base.Initialize(controller, initValues, team, entityId);
        // A single boost instance is created per chest and reused on every kill; its label matches
        // the effect stack created on death.
        careBoost = new EntityBoost(1, false, BoostType.None, 100000, null, null, "Enemy intel", -1 , 1);
    }

    protected override void OnTakeEntityDataPackage(EntityDataPackage pack){
        base.OnTakeEntityDataPackage(pack);
        // careBoost must already exist here, or this line throws.
        careBoost.boostIcon = pack.icon;
    }

    public override bool IsTargetableBy(IEntityControllable attacker){
        return attacker.EntityType == EType.Hero && base.IsTargetableBy(attacker);
    }

    public override float ReceiveHit( float dmg, IAttackerControllable attacker, Skill skill){
        var rv = base.ReceiveHit(dmg, attacker, skill);

        // The warning is shown only when damage was actually dealt.
        if (rv > 0 && Singleton<PlayerManager>.instance.LocalHeroTeam != attacker.EntityTeam)
            PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f, "Your intel is attacked by " + attacker.EntityName);

        return rv;
    }

    protected override void OnStateChange(EntityState before, EntityState after){
        base.OnStateChange(before, after);
        // before == Dead means the chest is leaving the dead state, which is its respawn.
        if (before == EntityState.Dead && Singleton<PlayerManager>.instance.LocalHero != null)
            PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f, "Intel of " + EntityTeam + " is respawned");

        if (after == EntityState.Dead){
            var killer = ComputeLastKiller();
            // Kills by non-heroes grant no boost, effect or message.
            if (killer.EntityType != EType.Hero)
                return;

            // Owner is set before the boost is handed to the killer's controller.
            careBoost.Owner = killer;
            killer.Controller.HandleEntityBoost(careBoost);

            if (Singleton<PlayerManager>.instance.LocalHero != null &&
                Singleton<PlayerManager>.instance.LocalHero.Id == killer.Id)
                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f, "Got to spawn point and get your reward - you must not die!");

            EffectManager.CreateStack("Enemy intel", killer);

            PersistentSingleton<GUIManager>.instance.GameLayout.HUDGameMessage.AddMessage(killer, GameMessageType.INTEL_STOLEN);

        }
    }
}
