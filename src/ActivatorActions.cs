/*
 * Extends attacker actions and keeps the entity as an EntityActivator, or null otherwise.
 */
using Assets._Controllable.BasicEntity;

class ActivatorActions : AttackerActions
{
    protected EntityActivator Activator { get; set; }

    public override void Initialize(IEntityControllable entity)
    {
        Activator = entity as EntityActivator;
        base.Initialize(entity);
    }
}
