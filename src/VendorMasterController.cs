/*
 * Controller for a vendor that creates its sender in multiplayer and, when a hit leaves the vendor
 * dead, schedules a respawn where it died.
 */
using Assets._AI.Controller.BasicEntity;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.BasicEntity;

using UnityEngine;

public class VendorMasterController : EntityMasterController
{
    public override IEntityControllable Entity
    {
        get
        {
            return Vendor;
        }
    }

    protected VendorEntity Vendor { get; set; }

    public override void Initialize()
    {
        Vendor = GetEntityComponent<VendorEntity>();

        if (NetworkManager.instance.isMultiplayer)
        {
            Vendor.Sender = new EntitySender(Vendor, 0.3f);
        }
        base.Initialize();
    }

    private Vector3 lastVendorPos;

    public override void HandleHit(float dmg, IAttackerControllable attacker, Skill skill, bool forceDmg = false)
    {
        base.HandleHit(dmg, attacker, skill, forceDmg);

        // After a hit that leaves the vendor dead, a helper object under the vendor's parent uses
        // MethodActivator to call SelfRespawn after RespawnInterval seconds, then destroys itself.
        if (Vendor.State == EntityState.Dead)
        {
            GameObject respawner = new GameObject("VendorRespawner");
            respawner.transform.parent = Vendor.Trans.parent;
            respawner.AddComponent<MethodActivator>().SetMethodToActivate(SelfRespawn, Vendor.RespawnInterval);
            // The death position is stored here and is read only when the timer fires.
            lastVendorPos = Vendor.Position;
        }
    }

    /// <summary>
    /// Respawns at the position saved when the vendor died.
    /// </summary>
    private void SelfRespawn()
    {
        Respawn(lastVendorPos);
    }
}
