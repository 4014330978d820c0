using System;
using System.IO;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Debug;
using Assets._Manager;
using Assets.maps;
using UnityEngine;
using Xunit;

/// <summary>
/// A unit made the way a match makes it: EntityManager.SpawnMasterEntity with the jungle as the
/// monster initializer and the monster values of the shipped init data. Its master controller then
/// decides its hits, its attacks and its walk.
/// </summary>
public class EntityMasterControllerTests : IDisposable
{
    private readonly string dataFile = Path.Combine(Path.GetTempPath(), "initData-" + Guid.NewGuid().ToString("N") + ".json");
    private readonly string shippedDataFile = InitDataManager.InitDataJsonFileName;

    public EntityMasterControllerTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.05f;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "initData.json"), dataFile);
        InitDataManager.InitDataJsonFileName = dataFile;
        foreach (DebugOption option in new[] { DebugOption.attack, DebugOption.path, DebugOption.search, DebugOption.qtree })
            DebugManager.options[option] = true;

        var managers = new GameObject("Managers");
        managers.AddComponent<BuildInfo>();
        managers.AddComponent<PlayerManager>();
        managers.AddComponent<NetworkManager>().IsSoloMode = true;
        managers.AddComponent<GameStateManager>();
        GameStateManager.Current = new GameStateItem { Type = GameStateType.PlayingGame };
        managers.AddComponent<MapManager>();
        managers.AddComponent<DataLoader>();
        managers.AddComponent<DataPackageManager>();
        managers.AddComponent<EntityManager>().prefabs = new Entity[0];
        // The match clock only; its Start would enter the game's state machine.
        managers.AddComponent<Assets.game.GameManager>().enabled = false;
        managers.AddComponent<EffectManager>().bloodPrefab = PlayerLoop.CreatePrefab("Blood");
        managers.AddComponent<LanguageManager>();
        managers.AddComponent<InitDataManager>().LoadDataFromJson();

        var map = new GameObject("Minimap");
        map.SetActive(false);
        var pawns = map.AddComponent<PawnDrawer>();
        var minimap = map.AddComponent<MinimapScreener>();
        minimap.mapLeftBot = new Vector2(-50, -50);
        minimap.mapSize = new Vector2(100, 100);
        minimap.fullViewMapPlane = new GameObject("MapPlane").transform;
        map.SetActive(true);
        managers.AddComponent<QuadTreeSystem>();
        // The minimap's drawing has no camera to draw with here.
        minimap.enabled = false;
        pawns.enabled = false;
        managers.AddComponent<AstarPath>();

        managers.AddComponent<JungleManager>();
        PlayerLoop.RunFrame();
    }

    public void Dispose()
    {
        InitDataManager.InitDataJsonFileName = shippedDataFile;
        File.Delete(dataFile);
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

    private static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
            PlayerLoop.RunFrame();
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
}
