/*
 * Pool contract in which TakeOne hands out an instance for a prefab and PutBack returns an
 * instance to the pool.
 */
using Assets._Controllable.BasicEntity;

namespace Assets._Manager.EntityPool
{
    public interface IPoolsEntity
    {
        Entity TakeOne(Entity prefab);
        void PutBack(Entity entityInstance);
    }
}
