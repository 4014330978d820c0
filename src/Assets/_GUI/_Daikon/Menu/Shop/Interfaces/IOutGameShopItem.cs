/*
 * Adds item data to the shop product contract: a size vector, a texture, an asset name and a hero
 * definition id string.
 */
using System;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop.Interfaces
{
    public interface IOutGameShopItem : IOutGameShopProduct
    {
        /// <summary>
        /// Separate from the inherited Size property, and nothing here ties the two values
        /// together.
        /// </summary>
        Vector2 GetItemSize();
        Texture2D GetTexture();
        String GetAssetName();
        String GetHeroDefId();
    }
}
