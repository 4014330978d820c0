using Assets._Controllable.BasicEntity;
using Assets._Network.Codes;
using Assets._Network.Sender.BasicEntity;
using ExitGames.Client.Photon;
using UnityEngine;


/// <summary>
/// Collects chest vendor state per entity Id in newData, and each change re-sends the whole table
/// under ChestData. ResetReliableModified swaps in a fresh table, so after a reset only entities
/// changed since then are sent.
/// </summary>
public class ChestVendorSender : EntitySender
{

    public ChestVendorSender(ChestVendor entity): base(entity,.3f){
        _chest = entity;
        newData = new ExitGames.Client.Photon.Hashtable();
    }

    private readonly ChestVendor _chest;

    private Hashtable newData;

    protected override void ResetReliableModified(){
        // A new table is created instead of clearing the old one, so the table already handed to
        // OnPropertyChanged is left intact.
        newData = new ExitGames.Client.Photon.Hashtable();
        base.ResetReliableModified();
    }

    public void OnSetIsOpenedForEntity(IEntityControllable entity, bool value){
        // The entry is created on first change, so isOpened and openTime from separate calls build
        // up in the same object.
        if (!newData.ContainsKey(entity.Id))
            newData.Add(entity.Id, new ChestVendor.ChestVendorData());
        ((ChestVendor.ChestVendorData)newData[entity.Id]).isOpened = value;
        OnPropertyChanged(EntityProperty.ChestData, newData, false);
    }

    public void OnSetNextOpenTimeForEntity(IEntityControllable entity, int time){
        if (!newData.ContainsKey(entity.Id))
            newData.Add(entity.Id, new ChestVendor.ChestVendorData());
        ((ChestVendor.ChestVendorData)newData[entity.Id]).openTime = time;
        OnPropertyChanged(EntityProperty.ChestData, newData, false);
    }
}
