using System;
using System.Linq;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Manager;
using Assets._Skins;
using Assets.maps;
using UnityEngine;
using Xunit;

/// <summary>
/// Units made the way a match makes them: a monster by EntityManager.SpawnMasterEntity with the
/// jungle as its initializer, a bot hero by the BotManager, with the shipped init data. Their master
/// controllers then decide their hits, attacks, walks, kills and the bot's behaviour tree.
/// </summary>
public class EntityMasterControllerTests : IDisposable
{
    public EntityMasterControllerTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.05f;
        // The updater scene's managers and the start program's main scene, then the map's minimap
        // and jungle.
        GuiScene.MainScene();
        foreach (DebugOption option in new[] { DebugOption.attack, DebugOption.path, DebugOption.search, DebugOption.qtree })
            DebugManager.options[option] = true;
        // No minimap pawns: the scene's pawn particle systems are art (DebugManager.Start may have turned them on).
        DebugManager.options[DebugOption.minimap] = false;
        NetworkManager.instance.IsSoloMode = true;
        GameStateManager.Current = new GameStateItem { Type = GameStateType.PlayingGame };
        GuiScene.Minimap();
        new GameObject("JungleManager").AddComponent<JungleManager>();
        PlayerLoop.RunFrame();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
    }

    private static Monster SpawnWolf(Vector3 position, Team team)
    {
        var prefab = PlayerLoop.CreatePrefab("Wolf");
        prefab.AddComponent<Seeker>();
        prefab.AddComponent<lolAvoidance>();
        prefab.AddComponent<EntityPath>();
        prefab.AddComponent<Reactor>();
        var monster = prefab.AddComponent<Monster>();
        monster.baseName = "Wolf";
        monster.EntityType = EType.Monster;
        monster.awakeTeam = team;
        prefab.AddComponent<MonsterMasterController>();
        var wolf = (Monster)Singleton<EntityManager>.instance.SpawnMasterEntity(monster, position, Quaternion.identity);
        // The bite comes with the data package, which the content server would send.
        wolf.SimpleAttackBullet = PlayerLoop.CreatePrefab("Bite").AddComponent<BulletEffect>();
        return wolf;
    }

    // A bullet as its prefab holds it, with no arc.
    private static T Bolt<T>() where T : BulletEffect
    {
        var bolt = PlayerLoop.CreatePrefab("Bolt").AddComponent<T>();
        bolt.speed = 1;
        bolt.realisticMoveEffect = new BulletEffect.RealisticMoveEffect();
        return bolt;
    }

    private static Hero SpawnBot(Vector3 spawnPoint)
    {
        InitDataManager.instance.InGameSettings.First(s => s.gameMode == GameMode.Classic).Setup();
        // The hero's prefab carries the bot actions its behaviour trees name.
        GuiScene.HeroPrefab().gameObject.AddComponent<IorwethActionsWithHeroesAndFountain>();
        GuiScene.HeroSpawn(Team.West, spawnPoint);
        PlayerLoop.RunFrame();

        BotManager.instance.SpawnBotHero(new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.West, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });
        return (Hero)Singleton<EntityManager>.instance.GetEntity(80);
    }

    private static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame();
    }

    // A skill running the given script, its data package holding one effect.
    private static Skill ScriptedSkill(IAttackerControllable owner, string script)
    {
        string name = script.Substring(0, script.IndexOf('('));
        var package = PlayerLoop.CreatePrefab(name).AddComponent<SkillDataPackage>();
        package.bullets = new BulletEffect[0];
        package.morphs = new Transform[0];
        package.effects = new[] { PlayerLoop.CreatePrefab(name + "Fx").transform };
        package.stacks = new StackEffect[0];
        DataPackageManager.instance.SkillDict[name] = package;
        var skill = new GameObject(name).AddComponent<Skill>();
        skill.Initialize(owner, new SkillData { skillName = name, skillDataPackage = name, type = SkillType.TargetSupport, workTime = 10, scriptableSkill = script });
        return skill;
    }

    // Every roll of the hero's chances comes out 0, so each chance succeeds.
    private class ZeroRandom : System.Random
    {
        public override double NextDouble() { return 0; }
    }

    [Fact]
    public void MonsterSpawnedByTheEntityManagerTakesAHitAndDiesOfTheLast()
    {
        Monster wolf = SpawnWolf(new Vector3(0, 0, 0), Team.East);
        Monster hunter = SpawnWolf(new Vector3(30, 0, 0), Team.West);

        Assert.True(wolf.Controller.IsEntityMaster);
        Assert.Same(wolf, wolf.Controller.Entity);

        wolf.Controller.HandleHit(100, hunter, null);
        Assert.InRange(wolf.Life, 1, 499);
        Assert.Equal(wolf.MaxLife - wolf.Life, wolf.LostLife, 3);

        wolf.Controller.HandleHit(10000, hunter, null);
        Assert.Equal(EntityState.Dead, wolf.State);
        Assert.Same(hunter, wolf.Killer);
    }

    [Fact]
    public void MonsterWalksAroundAWallAlongItsPath()
    {
        // A wall across the straight way, from x -6 to 6 at z 3 to 5.
        var wall = new GameObject("Wall").AddComponent<Pathfinding.GraphUpdateScene>();
        wall.points = new[] { new Vector3(-6, 0, 3), new Vector3(6, 0, 3), new Vector3(6, 0, 5), new Vector3(-6, 0, 5) };
        wall.Apply(AstarPath.active);
        Monster wolf = SpawnWolf(new Vector3(0, 0, 0), Team.East);
        var target = new Vector3(0, 0, 8);

        wolf.MoveTargetPosition = target;
        float widest = 0;
        for (int i = 0; i < 150; i++)
        {
            PlayerLoop.RunFrame();
            Assert.False(wolf.Position.z > 3.5f && wolf.Position.z < 4.5f && Mathf.Abs(wolf.Position.x) < 5f, "walked through the wall at " + wolf.Position);
            widest = Mathf.Max(widest, Mathf.Abs(wolf.Position.x));
        }

        Assert.InRange(widest, 5f, 12f);
        Assert.InRange((wolf.Position - target).magnitude, 0, 0.5f);
        Assert.Equal(EntityState.Stay, wolf.State);
    }

    [Fact]
    public void MonsterAttacksAnEnemyInRange()
    {
        Monster wolf = SpawnWolf(new Vector3(0, 0, 0), Team.East);
        Monster prey = SpawnWolf(new Vector3(1.5f, 0, 0), Team.West);

        RunFrames(40);

        Assert.Same(prey, wolf.AttackTarget);
        Assert.Equal(EntityState.Attack, wolf.State);
        Assert.True(prey.Life < prey.MaxLife);
    }

    // A monster's actions go to the other players with its reliable properties: over a match it
    // performs more than 256, each send taking those queued since the last.
    [Fact]
    public void MonsterSendsMoreThan256ActionsOverAMatch()
    {
        Monster wolf = SpawnWolf(new Vector3(0, 0, 0), Team.East);
        var sender = new Assets._Network.Sender.BasicEntity.EntitySender(wolf);

        for (int i = 0; i < 300; i++)
        {
            sender.SendAction(new ExitGames.Client.Photon.Hashtable());
            PlayerLoop.RunFrame();
            sender.SendParameters();
        }
    }

    // A pooled bullet that hit a unit, fired again at a point, leaves that unit alone.
    [Fact]
    public void PooledBulletFiredAtAPointDoesNotHitItsEarlierTarget()
    {
        Monster hunter = SpawnWolf(new Vector3(10, 0, 0), Team.West);
        Monster wolf = SpawnWolf(new Vector3(0, 0, 0), Team.East);
        BulletEffect bolt = Bolt<BulletEffect>();
        BulletEffect first = EffectManager.ShotBullet(bolt, wolf.Trans, hunter, 100, null);
        RunFrames(10);
        float life = wolf.Life;
        Assert.True(life < wolf.MaxLife);

        BulletEffect second = EffectManager.ShotBullet(bolt, new Vector3(10, 0, 10), hunter, 100, null);
        RunFrames(10);

        Assert.Same(first, second);
        Assert.Equal(life, wolf.Life);
    }

    // A bullet that drops its leftover part as its shooter dies goes back to the pool all the same.
    [Fact]
    public void BulletWhoseShooterDiesInFlightGoesBackToThePool()
    {
        Monster hunter = SpawnWolf(new Vector3(10, 0, 0), Team.West);
        Monster wolf = SpawnWolf(new Vector3(0, 0, 0), Team.East);
        BulletEffect bolt = Bolt<BulletEffect>();
        bolt.partToLeaveBeforeDestroy = new GameObject("Trail").transform;
        bolt.partToLeaveBeforeDestroy.parent = bolt.transform;
        bolt.destroyPartToLeaveOnRupt = true;
        BulletEffect shot = EffectManager.ShotBullet(bolt, wolf.Trans, hunter, 100, null);

        hunter.Controller.HandleHit(10000, wolf, null);
        RunFrames(10);

        Assert.True(wolf.Life < wolf.MaxLife);
        Assert.True(shot.IsInPool);
    }

    // An area skill's bullet with additional bullets flies to its point and hits what stands there.
    [Fact]
    public void AreaSkillBulletWithAdditionalBulletsHitsAtItsPoint()
    {
        Monster hunter = SpawnWolf(new Vector3(10, 0, 0), Team.West);
        Monster wolf = SpawnWolf(new Vector3(0, 0, 0), Team.East);
        var skill = new GameObject("Blast").AddComponent<Skill>();
        skill.Initialize(hunter, new SkillData { skillName = "Blast", type = SkillType.AreaTarget, additionalBullets = 2, range = 10, explosionRange = 2 });

        EffectManager.ShotBullet(Bolt<CollidableBulletEffect>(), wolf.Position, hunter, 100, skill);
        RunFrames(10);

        Assert.True(wolf.Life < wolf.MaxLife);
    }

    // A beam aimed at a point, with no entity as its target, kills the monster in its way and leaves
    // its after-kill effect on it.
    [Fact]
    public void BeamAimedAtAPointMarksTheMonsterItKills()
    {
        Hero bot = SpawnBot(new Vector3(-10, 0, 0));
        Monster wolf = SpawnWolf(new Vector3(-8, 0, 0), Team.East);
        wolf.MainRendererComponent.afterKillTarget = wolf.Trans;
        Skill skill = bot.GetSkill(0);
        skill.WorkTime = 1;
        skill.ExplosionRange = 1;
        var beam = PlayerLoop.CreatePrefab("Beam").AddComponent<JoinBulletEffect>();
        beam.afterKillPrefab = PlayerLoop.CreatePrefab("Remains").transform;
        beam.realisticMoveEffect = new BulletEffect.RealisticMoveEffect();
        beam = (JoinBulletEffect)UnityEngine.Object.Instantiate(beam);

        beam.Initialize(new Vector3(-8, 0, 0), bot, 10000, skill);
        RunFrames(5);

        Assert.Equal(EntityState.Dead, wolf.State);
        Assert.NotNull(wolf.Trans.Find("Remains(Clone)"));
    }

    [Fact]
    public void BotHeroWhoKillsAMonsterIsPaidAndScores()
    {
        Hero bot = SpawnBot(new Vector3(-10, 0, 0));
        Monster wolf = SpawnWolf(new Vector3(20, 0, 0), Team.East);
        float cash = bot.Wallet.Cash;
        int exp = bot.Exp;

        wolf.Controller.HandleHit(10000, bot, null);

        Assert.Equal(1, bot.Score.MinionKills);
        Assert.True(bot.Wallet.Cash > cash);
        Assert.True(bot.Exp > exp);
    }

    [Fact]
    public void BotHeroRunsItsBehaviourTreeAndCastsItsEscapeSkill()
    {
        var fountain = new Vector3(-10, 0, 0);
        Hero bot = SpawnBot(fountain);
        var controller = (HeroMasterController)bot.Controller;
        var tree = ScriptableObject.CreateInstance<Reactable>();
        tree.json = "{\"__type\":\"React.Root\",\"children\":[{\"__type\":\"React.ActionNode\",\"method\":\"CastVendettaTowardsFountain\"}]}";
        tree.behaviourTypes = new[] { "IorwethActionsWithHeroesAndFountain" };
        controller.heroAI.AIReactor.reactable = tree;
        // Away from its fountain (the spawn point), so the escape has a way to go.
        bot.FixedPosition = fountain + new Vector3(0, 0, 8);
        Skill skill = bot.GetSkill(2);
        skill.Level = 1;

        controller.RunAI();
        RunFrames(40);

        Assert.True(controller.heroAI.IsHeroControlledByAI);
        Assert.Same(skill, bot.LastCastedSkill);
        Assert.False(skill.IsActivable);
    }

    [Fact]
    public void MaxedSkillLevelCanBeLoweredAgain()
    {
        Hero bot = SpawnBot(new Vector3(-10, 0, 0));
        Skill skill = bot.GetSkill(0);
        skill.Level = skill.MaxLvl;

        // Off the test's thread, so a setter that never returns fails the test instead of hanging it.
        var lowering = System.Threading.Tasks.Task.Run(() => skill.Level = 1);

        Assert.True(lowering.Wait(5000), "lowering a maxed skill never returned");
        Assert.Equal(1, skill.Level);
    }

    // The water, the power surge, the unbreakable bonus and the wolf form each raise the stats
    // their boosts are named for.
    [Fact]
    public void SkillBoostsRaiseTheStatsTheyAreFor()
    {
        Hero bot = SpawnBot(new Vector3(-10, 0, 0));
        Monster pickup = SpawnWolf(new Vector3(20, 0, 0), Team.East);
        float manaRegen = bot.ManaRegen, attackSpeed = bot.AttackSpeed, lifeRegen = bot.LifeRegen;

        ScriptedSkill(bot, "Water()").ScriptableSkill.Activate();
        Assert.Equal(manaRegen + 0.05f * bot.MaxMana, bot.ManaRegen, 3);
        manaRegen = bot.ManaRegen;
        ScriptedSkill(pickup, "PowerSurgeBonus()").ScriptableSkill.Activate(bot);
        Assert.Equal(1.5f * manaRegen, bot.ManaRegen, 3);
        ScriptedSkill(pickup, "UnbreakableBonus()").ScriptableSkill.Activate(bot);
        Assert.Equal(0.9f, bot.Armor, 3);
        Assert.Equal(0.9f, bot.MagicResistance, 3);
        Assert.Equal(lifeRegen + bot.LifeRegenBase, bot.LifeRegen, 3);
        ScriptedSkill(bot, "TheBeastWithin(none,0,0,0.5,0,0)").ScriptableSkill.Activate();
        Assert.Equal(attackSpeed + 0.5f, bot.AttackSpeed, 3);
    }

    // The thorn item's proc hits the enemy heroes near its hero, never the hero itself.
    [Fact]
    public void ThornItemLeavesItsOwnHeroAlone()
    {
        Hero bot = SpawnBot(new Vector3(-10, 0, 0));
        Monster wolf = SpawnWolf(new Vector3(-9, 0, 0), Team.East);
        ScriptedSkill(bot, "DefenseItem0Tier1Skill()");
        bot.RandomGenerator = new ZeroRandom();

        bot.Controller.HandleHit(10, wolf, null);

        Assert.InRange(bot.MaxLife - bot.Life, 0, 10);
    }

    // A sold item's skill no longer shortens the cooldowns of the skills its hero uses.
    [Fact]
    public void SoldMagicItemNoLongerShortensCooldowns()
    {
        Hero bot = SpawnBot(new Vector3(-10, 0, 0));
        Monster wolf = SpawnWolf(new Vector3(-5, 0, 0), Team.East);
        UnityEngine.Object.Destroy(ScriptedSkill(bot, "MagicItem0Tier2Skill()").gameObject);
        PlayerLoop.RunFrame();
        var nap = new GameObject("Nap").AddComponent<Skill>();
        nap.Initialize(bot, new SkillData { skillName = "Nap", type = SkillType.Passive, coolDown = 10 });
        float activation = nap.ActivationTime;
        bot.RandomGenerator = new ZeroRandom();

        bot.UseSkill(nap, wolf);

        Assert.Equal(activation, nap.ActivationTime);
    }

    [Fact]
    public void BotHeroSpawnsAtTheMapsOnlySpawnPoint()
    {
        InitDataManager.instance.InGameSettings.First(s => s.gameMode == GameMode.Classic).Setup();
        GuiScene.HeroPrefab();
        var spawn = new GameObject("HeroSpawn").AddComponent<SpawnPoint>();
        spawn.points = new[] { new Vector3(-10, 0, 0) };
        spawn.team = Team.West;
        spawn.type = EType.Hero;
        spawn.useWorldSpace = true;
        PlayerLoop.RunFrame();

        BotManager.instance.SpawnBotHero(new PlayerInfo { Name = "Bot", CharacterName = "Warrior", Team = Team.West, HeroID = 80, SlotNumber = 0, HeroParams = new HeroParams(), IsBot = true });

        var bot = (Hero)Singleton<EntityManager>.instance.GetEntity(80);
        Assert.NotNull(bot);
        Assert.Equal(-10, bot.Position.x, 3);
    }
}
