/*
 * Loads the shipped initData.json through InitDataManager and checks a handful of its values, then
 * writes it back with ApplyChanges, reloads it and checks that the same values and the same export
 * come out. Each test gets its own copy of the file in the temp folder: the constructor copies it
 * there and points the static InitDataManager.InitDataJsonFileName at it, and Dispose points that
 * name back and deletes the copy. A second test checks how ObjectCopier.DeepCopy treats lists,
 * inherited private fields and references that lead back to the copied object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets._GalmetecServerEngine;
using Assets._Manager;
using UnityEngine;
using Xunit;

/// <summary>
/// The init data as InitDataManager reads it from its local file: the shipped initData.json fills
/// the models container, and ApplyChanges writes back JSON that loads to the same values.
/// </summary>
public class InitDataTests : IDisposable
{
    /// <summary>
    /// A new Guid in every name gives each test instance its own file, so ApplyChanges only ever
    /// writes to a copy and never to the file next to the test assembly.
    /// </summary>
    private readonly string file = Path.Combine(Path.GetTempPath(), "initData-" + Guid.NewGuid().ToString("N") + ".json");
    /// <summary>
    /// The field initializer runs before the constructor body overwrites the static name, so this
    /// holds the name in use before the test and Dispose can put it back.
    /// </summary>
    private readonly string shippedFileName = InitDataManager.InitDataJsonFileName;

    public InitDataTests()
    {
        PlayerLoop.Reset();
        // File.Copy throws when the target already exists; the Guid in the name keeps the target
        // new.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "initData.json"), file);
        InitDataManager.InitDataJsonFileName = file;
        // A LanguageManager component sits in the scene before any InitDataManager is added by the
        // tests.
        new GameObject("LanguageManager").AddComponent<LanguageManager>();
    }

    public void Dispose()
    {
        // The file name is static and shared by every test in the process, so it must be reset
        // before the copy it names is deleted.
        InitDataManager.InitDataJsonFileName = shippedFileName;
        File.Delete(file);
        PlayerLoop.Reset();
    }

    [Fact]
    public void ShippedInitDataLoadsAndItsExportLoadsToTheSameValues()
    {
        InitDataManager manager = new GameObject("InitDataManager").AddComponent<InitDataManager>();

        manager.LoadDataFromJson();
        AssertMatchValues(manager);
        // The export is taken from the first load, before anything is written, so the comparison
        // at the end tests the whole round trip.
        string exported = XMLDataParser.ExportAllInitDataToModelsContainer();

        manager.ApplyChanges();
        // Dropping the loaded container means the values checked next can only come from loading
        // the file that ApplyChanges has just written.
        InitDataManager.ModelsContainer = null;
        manager.LoadDataFromJson();

        AssertMatchValues(manager);
        // An equal export after the reload shows that writing and reading again lost or changed no
        // value that the export covers.
        Assert.Equal(exported, XMLDataParser.ExportAllInitDataToModelsContainer());
    }

    // The heroes of bots and players take a deep copy of the loaded init values: its lists are
    // shared, a base class's private fields come along, and a back-reference points at the copy.
    [Fact]
    public void DeepCopySharesListsAndCopiesBaseFieldsAndBackReferences()
    {
        InitDataManager manager = new GameObject("InitDataManager").AddComponent<InitDataManager>();
        manager.LoadDataFromJson();
        HeroInitValues warrior = manager.GetHeroInitValuesByName("Warrior");

        // DeepCopy returns an object, so the result is cast back to the type it copied.
        var hero = (HeroInitValues)ObjectCopier.DeepCopy(warrior);

        Assert.NotSame(warrior, hero);
        // The proficiency tiers list is the same instance in the original and the copy, so a
        // change to it through one hero shows through the other.
        Assert.Same(warrior.proficienciesTiers, hero.proficienciesTiers);
        // The parent and its child point at each other, and the secret lives in a private field of
        // the child's base class, which a copy that walked only the child's own fields would miss.
        var parent = new CopiedParent { names = new Dictionary<string, int> { { "a", 1 } } };
        parent.child = new CopiedChild { parent = parent };
        parent.child.SetSecret(7);
        var copy = (CopiedParent)ObjectCopier.DeepCopy(parent);
        Assert.Same(parent.names, copy.names);
        Assert.Equal(7, copy.child.Secret);
        // The child's back-reference in the copy points at the copied parent, not at the original,
        // so the cycle is kept inside the copy.
        Assert.Same(copy, copy.child.parent);
    }

    public class CopiedParent
    {
        public CopiedChild child;
        public Dictionary<string, int> names;
    }

    public class CopiedBase
    {
        private int secret;
        public int Secret { get { return secret; } }
        public void SetSecret(int value) { secret = value; }
    }

    public class CopiedChild : CopiedBase
    {
        public CopiedParent parent;
    }

    /// <summary>
    /// Spot checks on the shipped data, with a hero, its four skills in order, a skill type, an
    /// item price, the tower count, two entities' life and a game mode's starting cash; both loads
    /// in the first test must pass them.
    /// </summary>
    private static void AssertMatchValues(InitDataManager manager)
    {
        HeroInitValues warrior = manager.GetHeroInitValuesByName("Warrior");
        Assert.Equal(600f, warrior.maxLife);
        Assert.Equal(new[] { "SwordStrike", "WhirlingBlade", "ShieldUp", "GroundSlam" }, manager.GetHeroSkills(warrior).Select(s => s.skillName));
        Assert.Equal(SkillType.HitEmAll, manager.GetSkillByName("WhirlingBlade").type);
        Assert.Equal(400, ((Assets._Inventory.New.Item)manager.GetItemById(new Assets._Common.Id("LongSword"))).Price);
        Assert.Equal(3, manager.Towers.Length);
        Assert.Equal(450f, manager.MinionMelee.maxLife);
        Assert.Equal(5000f, manager.BaseBuilding.maxLife);
        Assert.Contains(manager.InGameSettings, s => s.gameMode == GameMode.Classic && s.inventorySettings.cash == 320);
    }
}
