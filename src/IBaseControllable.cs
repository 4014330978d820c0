/*
 * Marker over IEntityControllable that adds no members of its own.
 */
using Assets._Controllable.BasicEntity;

public interface IBaseControllable : IEntityControllable
{
}
