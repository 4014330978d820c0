/*
 * Joins IMoverControllable and ISpawnControllable into one type, adding no members.
 */
using Assets._Controllable.BasicEntity;

public interface IMovingSpawnControllable : IMoverControllable, ISpawnControllable
{
}
