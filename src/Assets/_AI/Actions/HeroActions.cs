using System.Collections.Generic;
using System.Linq;
using Assets._AI;
using Assets._AI.Shopping;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Manager;
using Assets._Shop;
using React;
using UnityEngine;

/// <summary>
/// A bot hero: the reactor runs the hero's behaviour tree (BotManager's custom AI for the hero, or
/// the mode's default) over these conditions and actions, which give their orders through the
/// hero's master controller like a player's commands.
/// </summary>
public class HeroActions : AttackerActions
{
    /// <summary>
    /// Below this part of its life the hero counts as low.
    /// </summary>
    public float lowLifeFactor = 0.3f;

    private float lastThinkTime;
    private bool treeBuilt;
    private ShopItemChooserAi shopItemChooser;

    public IHeroControllable Hero { get; private set; }

    public Reactor AIReactor { get; private set; }

    public BotDifficulty Difficulty { get; private set; }

    public bool IsHeroControlledByAI
    {
        get { return AIReactor != null && AIReactor.enabled; }
    }

    protected HeroMasterController Controller
    {
        get { return Hero.Controller as HeroMasterController; }
    }

    public override void Initialize(IEntityControllable entity)
    {
        Hero = (IHeroControllable)entity;
        base.Initialize(entity);

        if (AIReactor == null)
        {
            AIReactor = GetEntityComponent<Reactor>() ?? gameObject.AddComponent<Reactor>();
            AIReactor.enabled = false;
        }
        if (Difficulty == null)
            Difficulty = new BotDifficulty(0.5f);
    }

    /// <summary>
    /// Starts the behaviour tree; the difficulty is the level the bot was given in the room.
    /// </summary>
    public void RunAI()
    {
        var player = PlayerManager.instance != null && PlayerManager.instance.PlayersInRoomOnStart != null
            ? PlayerManager.instance.PlayersInRoomOnStart.FirstOrDefault(p => p.HeroID == Hero.Id)
            : null;
        if (player != null)
            Difficulty.Level = player.Level;

        if (AIReactor.reactable == null && Singleton<BotManager>.instance != null)
        {
            var custom = Singleton<BotManager>.instance.customAI.FirstOrDefault(c => c.name == Hero.CharacterName || c.name == Hero.LocalEntity.CodeName);
            AIReactor.reactable = custom != null ? custom.reactGraph : Singleton<BotManager>.instance.defaultAI;
        }
        if (AIReactor.reactable == null)
        {
            Debug.LogWarning("[BotAI] No behaviour tree for " + Hero.EntityName, this);
            return;
        }

        AIReactor.enabled = true;
        if (!treeBuilt)
        {
            treeBuilt = true;
            AIReactor.Initialize();
        }
    }

    public void StopAI()
    {
        AIReactor.enabled = false;
    }

    public static Vector2 RandomUnitVector2D()
    {
        float angle = Random.Range(0f, 2f * Mathf.PI);
        return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }

    /// <summary>
    /// The own team's healing tower, or else the hero's spawn point.
    /// </summary>
    protected Vector3 FountainPosition
    {
        get
        {
            var botManager = Singleton<BotManager>.instance;
            if (botManager != null && botManager.Cache != null)
            {
                foreach (Entity fountain in botManager.Cache.GetEntities(BotCache.Fountain))
                {
                    if (fountain.EntityTeam == Hero.EntityTeam)
                        return fountain.Position;
                }
            }
            return Hero.SpawnPoint;
        }
    }

    #region Conditions

    public bool IsLowOnLife()
    {
        return Hero.Life < Hero.MaxLife * lowLifeFactor;
    }

    public bool IsHealed()
    {
        return Hero.Life >= Hero.MaxLife * 0.9f && Hero.Mana >= Hero.MaxMana * 0.9f;
    }

    public bool IsEnemyHeroInSight()
    {
        return FindNearestEnemy(EType.Hero) != null;
    }

    public bool IsAtFountain()
    {
        return Hero.HasInRange(FountainPosition, 3f);
    }

    public bool HasSkillPoints()
    {
        return Hero.AviableSkillPoints > 0;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Waits out the bot's thinking time, so an easier bot decides more slowly.
    /// </summary>
    public IEnumerator<NodeResult> Think()
    {
        while (lastThinkTime + Difficulty.TickDuration > Time.time)
            yield return NodeResult.Continue;
        lastThinkTime = Time.time;
        yield return NodeResult.Success;
    }

    public IEnumerator<NodeResult> AttackNearestEnemyHero()
    {
        var enemy = FindNearestEnemy(EType.Hero);
        if (enemy == null)
        {
            yield return NodeResult.Failure;
            yield break;
        }
        Controller.AttackOrFollow(enemy);
        yield return NodeResult.Success;
    }

    /// <summary>
    /// Casts the first ready skill that reaches the attack target.
    /// </summary>
    public IEnumerator<NodeResult> UseSkillOnTarget()
    {
        var target = Hero.AttackTarget;
        if (target != null && Hero.IsEnemy(target))
        {
            for (int i = 0; i < 4 && i < Hero.GetSkillCount(); i++)
            {
                var skill = Hero.GetSkill(i);
                if (skill == null || !skill.IsActivable || skill.ManaCost > Hero.Mana || !Hero.HasInRange(target, skill.Range))
                    continue;

                var skillParams = new SkillParams();
                skillParams.targetEntity = target;
                skillParams.targetPosition = target.Position;
                skillParams.startPosition = Hero.Position;
                skillParams.endPosition = target.Position;
                Controller.UseSkill(skill, skillParams);
                yield return NodeResult.Success;
                yield break;
            }
        }
        yield return NodeResult.Failure;
    }

    /// <summary>
    /// Walks to the fountain, answering attacks on the way only when hit.
    /// </summary>
    public IEnumerator<NodeResult> RetreatToFountain()
    {
        Controller.MoveToPositionOnMap(FountainPosition);
        while (Hero.IsAlive && !IsAtFountain() && Hero.State == EntityState.Run)
            yield return NodeResult.Continue;
        yield return IsAtFountain() ? NodeResult.Success : NodeResult.Failure;
    }

    public IEnumerator<NodeResult> TeleportToFountain()
    {
        if (!Hero.CanTeleport)
        {
            yield return NodeResult.Failure;
            yield break;
        }
        Controller.Teleport();
        while (Hero.State == EntityState.Teleport)
            yield return NodeResult.Continue;
        yield return IsAtFountain() ? NodeResult.Success : NodeResult.Failure;
    }

    /// <summary>
    /// Heads for the enemy base or commander, fighting whatever comes in sight on the way.
    /// </summary>
    public IEnumerator<NodeResult> PushLane()
    {
        var enemyBase = Singleton<EntityManager>.instance.GetEnemyBaseOrCommander(Hero);
        if (enemyBase == null)
        {
            yield return NodeResult.Failure;
            yield break;
        }
        Hero.AttackMode = AttackMode.Auto;
        if (!Hero.HasAttackTarget && Hero.MoveTargetPosition != enemyBase.Position)
            Hero.MoveTargetPosition = enemyBase.Position;
        yield return NodeResult.Success;
    }

    /// <summary>
    /// Spends the skill points, the last slot first.
    /// </summary>
    public IEnumerator<NodeResult> UpgradeSkills()
    {
        for (int i = 3; i >= 0 && Hero.AviableSkillPoints > 0; i--)
        {
            while (Hero.CanSkillBeUpgraded(i))
                Controller.IncreaseSkillLvl(i);
        }
        yield return NodeResult.Success;
    }

    /// <summary>
    /// Buys the next item of the bot's shop list from an own vendor the hero stands at.
    /// </summary>
    public IEnumerator<NodeResult> BuyItems()
    {
        var botManager = Singleton<BotManager>.instance;
        if (shopItemChooser == null && botManager != null && botManager.botsShopLists != null)
        {
            var shopList = botManager.botsShopLists.FirstOrDefault(l => l.botName == Hero.CharacterName) ?? botManager.botsShopLists.FirstOrDefault();
            if (shopList != null)
                shopItemChooser = gameObject.AddComponent<ShopItemChooserAi>().Initialize(shopList, Hero);
        }

        var vendor = botManager != null && botManager.Cache != null
            ? botManager.Cache.GetEntities(BotCache.Vendors).OfType<VendorEntity>().FirstOrDefault(v => v.EntityTeam == Hero.EntityTeam && v.HasInCatchArea(Hero))
            : null;
        var shop = vendor != null ? vendor.Shop as BaseShop : null;
        var itemId = shop != null && shopItemChooser != null ? shopItemChooser.RollNewItemToBuy(shop) : null;
        yield return itemId != null && Controller.BuyItem(itemId, vendor) ? NodeResult.Success : NodeResult.Failure;
    }

    #endregion
}
