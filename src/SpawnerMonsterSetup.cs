using Assets._Controllable.BasicEntity;
using UnityEngine;

/// <summary>
/// SpawnerMonsterSetup is configuration for greater flexibility
/// spawning monsters. Unlinke others this spawner has HardcodeInitValues
/// for monsters.
/// Using this in setup saves as from creating veryyy long list of monsters in level
/// designer. This can easily configurate stats via inspector.
/// </summary>
class SpawnerMonsterSetup : SpawnerEntitySetup
{
    public float maxLife;
    public float lifeRegen;
    public float visibilityRange;
    public float attackSpeed;
    public float damage;

    /// <summary>
    /// Left empty on purpose; this setup only supplies stats through InitValues.
    /// </summary>
    public override void Setup (Entity newEntity)
    {
    }

    public override EntityInitValues InitValues
    {
        // A new MonsterInitValues is built on every read, so inspector changes take effect at the
        // next spawn.
        get { return HardcodeInitValues(); }
    }

    private MonsterInitValues HardcodeInitValues()
    {
        // Values not set below come from the MinionMelee defaults, and the five inspector fields
        // replace the matching stats.
        return new MonsterInitValues (PersistentSingleton<InitDataManager>.instance.MinionMelee)
        {
            maxLife = maxLife,
            lifeRegen = lifeRegen,
            visibilityRange = visibilityRange,
            attackSpeed = attackSpeed,
            damage = damage
        };
    }
}
