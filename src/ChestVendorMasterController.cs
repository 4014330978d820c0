using Assets._AI.Controller.BasicEntity;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;
using Assets._Network.Sender.BasicEntity;
using Assets._Shop;

/// <summary>
/// Gives every hero their preferred item per category from the ChestVendor's shop when the game
/// starts. It subscribes in Initialize and unsubscribes in OnGameStart, so the handout runs once.
/// OnDestroy also unsubscribes if the GameManager still exists.
/// </summary>
public class ChestVendorMasterController : EntityMasterController{

    public ChestVendor Chest { get; private set; }

    public override IEntityControllable Entity { get { return Chest; } }

    public override void Initialize(){
        Chest = GetEntityComponent<ChestVendor>();
        if (Singleton<NetworkManager>.instance.isMultiplayer)
            Chest.Sender = new ChestVendorSender(Chest);
        Singleton<GameManager>.instance.onGameStartEvent += OnGameStart;
        base.Initialize();
    }

    protected void OnDestroy(){
        // Unity object check, which skips unsubscribing when the manager is already destroyed.
        if (Singleton<GameManager>.instance)
            Singleton<GameManager>.instance.onGameStartEvent -= OnGameStart;
    }

    public void OnGameStart(){
        Singleton<GameManager>.instance.onGameStartEvent -= OnGameStart;
        foreach (var entity in Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero))
            TryAddItemToHero(entity);
    }

    private void TryAddItemToHero(IEntityControllable heroControllable)
    {
        // The cast throws if an entity of type Hero does not implement IHeroControllable.
        var hero = (IHeroControllable)heroControllable;

        foreach (ShopCategory category in hero.HeroItemPreferences.Keys)
        {
            // A missing or empty preference falls back to the category default, which can be null.
            // Buy results are ignored, so a failed purchase simply leaves that category empty.
            var itemId = hero.HeroItemPreferences.GetItemOrFirstPossible(category);
            Chest.ChestShop.Buy(itemId, hero.Wallet, hero.ConsumableInventory);
        }
    }

}
