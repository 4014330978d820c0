/*
 * Signature for handlers told which attacker picked which new target.
 */
namespace Assets._Controllable.BasicEntity
{
   public delegate void NewAttackTargetEvent(IAttackerControllable attacker,  IEntityControllable target);
}
