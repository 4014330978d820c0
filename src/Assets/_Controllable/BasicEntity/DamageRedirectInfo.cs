/*
 * Groups a target, a mana cost and a damage factor.
 */
namespace Assets._Controllable.BasicEntity
{
    public class DamageRedirectInfo
    {
        public IEntityControllable target;
        public float manaCost;
        public float dmgFactor;
    }
}
