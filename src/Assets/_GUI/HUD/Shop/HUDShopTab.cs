/*
 * Unity component that only stores a ShopCategory value on its game object.
 */
using UnityEngine;
using Assets._Shop;

namespace Assets._GUI.HUD.Shop
{
    public class HUDShopTab : MonoBehaviour
    {
        public ShopCategory ShopCategory;
    }
}
