/*
 * Supplies AI checks for a banshee sister spawn on top of the simple-spawn actions, ending it when
 * it strays from its owner or its target dies.
 */
using UnityEngine;

namespace Assets._AI.Actions
{
    using React;

    using Assets._Controllable.BasicEntity;

    internal class BansheeSistersActions : SimpleSpawnActions
    {
        public override void Initialize(IEntityControllable entity)
        {
            base.Initialize(entity);
        }


        public bool CannotStayAlive()
        {
            // Squared distance is compared with 7*7, so a spawn 8 units away (64 > 49) cannot
            // stay.
            bool cannotStayAlive =
                (this.Spawn.Position - this.Owner.Position).sqrMagnitude > 7 * 7
                || !((BansheeSister)Spawn.LocalEntity).IsTargetAlive;
            return cannotStayAlive;
        }
    }
}
