/*
 * Marks a kind of IAttackerControllable and adds no members.
 */
using Assets._Controllable.BasicEntity;

public interface IHealingTowerControllable : IAttackerControllable
{
}
