/*
 * Declares one parameterless Pop method; without a modifier it is internal.
 */
namespace Assets._Controllable.BasicEntity
{
    interface IEntityPoolable
    {
        void Pop();
    }
}
