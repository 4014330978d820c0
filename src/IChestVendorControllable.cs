/*
 * Chest vendor contract that keeps state for each entity: whether the chest is open for that
 * entity and an integer next open time, each with a getter and a setter, plus registration and
 * removal of close events.
 */
using Assets._Controllable.BasicEntity;

public interface IChestVendorControllable : IEntityControllable
{
    float Range { get; }
    float UpdateInterval { get; }
    Assets._Shop.ChestShop ChestShop { get; }

    void AddOnCloseChestEvent(ChestVendor.ChestCloseForEntity chestOpened);
    void RemoveOnCloseChestEvent(ChestVendor.ChestCloseForEntity chestOpened);
    bool GetIsOpenedForEntity(IEntityControllable entity);
    void SetIsOpenedForEntity(IEntityControllable entity, bool value);
    int GetNextOpenTimeForEntity(IEntityControllable entity);
    void SetNextOpenTimeForEntity(IEntityControllable entity, int time);
}
