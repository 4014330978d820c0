/*
 * Empty marker over IEntityControllable with no members of its own.
 */
using Assets._Controllable.BasicEntity;

public interface IVendorEntityControllable : IEntityControllable
{
}
