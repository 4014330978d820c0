using System.Linq;
using Assets._AI;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

/// <summary>
/// A bot hero: the reactor runs the hero's behaviour tree (BotManager's custom AI for the hero, or
/// the mode's default) over these conditions and actions, which give their orders through the
/// hero's master controller like a player's commands.
/// </summary>
public class HeroActions : AttackerActions
{
    private bool treeBuilt;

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
}
