/*
 * Spawn actions that keep a reference to the hero who owns the spawned entity.
 */
using Assets;
using Assets._Controllable.BasicEntity;
using React;

class DerbisActions : SimpleSpawnActions {
    private IHeroControllable heroOwner;

    public DerbisActions() : base() {}
    public override void Initialize(IEntityControllable entity) {
        base.Initialize(entity);
        heroOwner = ((ISpawnControllable)entity).SpawnOwner as IHeroControllable;
    }

    public bool IsHeroInPickupRange() {
        // Compares squared distance with squared attack range, which avoids a square root; with
        // range 3, distances under 3 count as in range.
        return (heroOwner.Position - this.Entity.Position).sqrMagnitude < heroOwner.AttackRange * heroOwner.AttackRange;
    }
}
