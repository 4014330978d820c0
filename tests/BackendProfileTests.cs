using System.Collections.Generic;
using System.Linq;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Service;
using Xunit;

/// <summary>
/// The profile and inventory jobs against the backend stand-in, as ServiceManager runs them.
/// </summary>
[Collection("Backend")]
public class BackendProfileTests : BackendTestBase
{
    // The first profile download after login (ServiceManager.InitialGetUserProfile) brings the
    // characters with their bound items, the inventory and the reagents, with the day's login
    // counted and its reward added.
    [Fact]
    public void InitialProfileLoadBringsCharactersInventoryAndDailyReward()
    {
        UserProfile profile = (UserProfile)Run(() => new UserProfileService().InitialGetUserProfileByUserId(1)).Result;

        Assert.Equal("Alice", profile.Username);
        Assert.Equal(20, profile.Rank);
        Assert.Equal(7, profile.OverallMatchStatistics.TotalWins);
        HeroUserData knight = profile.Characters.Single();
        Assert.True(profile.OwnsHero("Knight"));
        Assert.Equal("sword_iron", knight.ItemSlots.Single(s => s.Type == "Weapon").BindedItem.DefId);
        Assert.Equal(2, profile.Inventory.PagesCount);
        Assert.Equal(new[] { "item-2", "item-3" }, profile.Inventory.Items.Select(i => i.Id).ToArray());
        Assert.True(profile.NewRewardGranted);
        Assert.Equal(1, profile.ConsecutiveLogins);
        Assert.Equal(210, profile.Reagents.Single(r => r.ReagentType == ReagentType.Aether).Quantity);

        UserProfile again = (UserProfile)Run(() => new UserProfileService().InitialGetUserProfileByUserId(1)).Result;
        Assert.False(again.NewRewardGranted);
        Assert.Equal(210, again.Reagents[0].Quantity);
    }

    // Binding an item (Hero.AddEquipmentItem) takes it out of the inventory into the slot, and
    // buying for reagents (ServiceManager.GetForReagents) lowers each reagent and adds the item;
    // the next reads show both.
    [Fact]
    public void BindingAndBuyingChangeTheNextInventoryRead()
    {
        UserProfileService profiles = new UserProfileService();
        InventoryService inventories = new InventoryService();
        ShoppingService shop = new ShoppingService();

        Assert.Equal("item-2", Run(() => profiles.BindItem(1, "Knight", "Armor", "item-2")).Result);
        Inventory inventory = (Inventory)Run(() => inventories.GetUserInventory(1)).Result;
        Assert.DoesNotContain(inventory.Items, i => i.Id == "item-2");
        List<HeroUserData> characters = (List<HeroUserData>)Run(() => profiles.GetAllUserCharacters(1)).Result;
        Assert.Equal("item-2", characters[0].ItemSlots.Single(s => s.Type == "Armor").BindedItem.Id);

        Assert.Equal((int)StartPurchaseMessage.START_TRANSACTION_SUCCESS, Run(() => shop.IsPurchasePossible(1, "skin_knight_red", ProductType.Skin)).Result);
        Assert.True((bool)Run(() => shop.PurchaseProductForReagents(1, "skin_knight_red", ProductType.Skin)).Result);
        List<Reagent> reagents = (List<Reagent>)Run(() => profiles.GetUserReagents(1)).Result;
        Assert.All(reagents, r => Assert.Equal(150, r.Quantity));
        inventory = (Inventory)Run(() => inventories.GetUserInventory(1)).Result;
        Assert.Contains(inventory.Items, i => i.DefId == "skin_knight_red");
        Assert.Equal((int)StartPurchaseMessage.USER_ALREADY_OWNS_THAT_PRODUCT, Run(() => shop.IsPurchasePossible(1, "skin_knight_red", ProductType.Skin)).Result);

        Assert.Equal("item-2", Run(() => profiles.UnbindItem(1, "Knight", "Armor")).Result);
        inventory = (Inventory)Run(() => inventories.GetUserInventory(1)).Result;
        Assert.Contains(inventory.Items, i => i.Id == "item-2" && i.PageNo == 0);
    }
}
