/*
 * Empty marker interface; every member comes from IEntityControllable.
 */
using Assets._Controllable.BasicEntity;

public interface IChestControllable : IEntityControllable
{
}
