/*
 * Common contract for shop products, with string getters for definition id, name and description,
 * a proficiency tier, and a read-only size.
 */
using System;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop.Interfaces
{
    public interface IOutGameShopProduct
    {
        String GetProductDefID();
        String GetProductName();
        String GetProductDescription();
        EquipmentItemProficiencyTier GetProficiencyTier();
        Vector2 Size { get; }
    }
}
