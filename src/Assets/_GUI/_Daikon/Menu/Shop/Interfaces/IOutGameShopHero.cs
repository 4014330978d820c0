/*
 * Adds a single method to the shop product contract that returns an entity name as a string.
 */
using System;
using Galmetec.ServerEngine.Client.Model;

namespace Assets._GUI._Daikon.Menu.Shop.Interfaces
{
    public interface IOutGameShopHero : IOutGameShopProduct
    {
            String GetEntityName();
    }
}
