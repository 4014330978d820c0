/*
 * Callback signatures for shop page purchases; ShopOnBuyInventory carries the same cost, currency
 * and reagent flag as ShopOnBuy but no description.
 */
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public delegate void ShopOnBuy(string description, float cost, string currency, bool usedReagents);
    public delegate void ShopOnBuyInventory(float cost, string currency, bool usedReagents);
}
