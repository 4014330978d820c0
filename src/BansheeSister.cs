/*
 * A spawn that follows one target entity. Setting Commands reads the target's id from the first
 * command, and each update either runs toward the target or matches its facing, while moving a
 * tenth of the way to it.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class BansheeSister : SimpleSpawn
{
    #region Fields
    private string[] commands;
    private IEntityControllable target;
    #endregion

    #region Properties
    public override string[] Commands
    {
        get
        {
            return this.commands;
        }
        set
        {
            base.Commands = value;
            this.commands = value;
            int targetId;
            // The first command must be an integer entity id; on failure only an error is logged
            // and the earlier target is kept.
            if (!int.TryParse(this.commands[0], out targetId))
            {
                Debug.LogError("Unable to parse command[0]!! " + this.commands[0]);
            }
            else
            {
                target = EntityManager.instance.GetEntity(targetId);
            }
        }
    }

    public bool IsTargetAlive
    {
        // A missing target counts as alive, so only a target in the Dead state gives false.
        get { return target == null || target.State != EntityState.Dead; }
    }
    #endregion

    #region Methods
    public override void UpdateEntity(bool updateState)
    {
        base.UpdateEntity(updateState);
        if (this.target == null || this.State == EntityState.Dead)
        {
            return;
        }
        // Squared distance over 2, about 1.41 units, means run toward the target; closer, copy its
        // rotation and stay.
        if ((target.Position - this.Position).sqrMagnitude > 2)
        {
            this.Trans.LookAt(target.Position, Vector3.up);
            this.State = EntityState.Run;
        }
        else
        {
            this.Trans.rotation = target.Trans.rotation;
            this.State = EntityState.Stay;
        }
        // Lerp by 0.1 closes a tenth of the gap per update: 10 units away becomes 9.
        this.Controller.Entity.Position = Vector3.Lerp(this.Position, target.Position, 0.1f);
    }
    #endregion
}
