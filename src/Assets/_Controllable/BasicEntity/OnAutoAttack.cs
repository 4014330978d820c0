/*
 * Signature for handlers told that an attacker auto-attacked a target.
 */
namespace Assets._Controllable.BasicEntity
{
    public delegate void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target);
}
