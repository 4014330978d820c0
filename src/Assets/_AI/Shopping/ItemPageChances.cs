using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How likely a bot is to shop on each page of the shop tree.
/// </summary>
[System.Serializable]
public class ItemPageChances
{
    public float damage = 1;
    public float defense = 1;
    public float magic = 1;

    public float GetChance(BotShopList.ShopPage page)
    {
        switch (page)
        {
            case BotShopList.ShopPage.Damage: return damage;
            case BotShopList.ShopPage.Defense: return defense;
            default: return magic;
        }
    }

    /// <summary>
    /// Draws one of the pages in proportion to its chance; with no chance at all, any of them.
    /// </summary>
    public BotShopList.ShopPage GetRandomPage(List<BotShopList.ShopPage> pages)
    {
        float total = 0;
        foreach (var page in pages)
            total += Mathf.Max(GetChance(page), 0);

        if (total <= 0)
            return pages[Random.Range(0, pages.Count)];

        float roll = Random.value * total;
        foreach (var page in pages)
        {
            roll -= Mathf.Max(GetChance(page), 0);
            if (roll < 0)
                return page;
        }
        return pages[pages.Count - 1];
    }
}
