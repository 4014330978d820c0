/*
 * Marker over IEntityControllable; it declares nothing beyond what that interface has.
 */
using Assets._Controllable.BasicEntity;

public interface IBridgeSupportControllable : IEntityControllable
{
}
