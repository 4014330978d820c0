using Assets._Controllable.BasicEntity;

/// <summary>
/// A spawn a skill puts over its owner to take the owner's damage (see DefenseItem2Tier2Skill);
/// only its owner can heal it, and it is shown only while it and its owner live.
/// </summary>
public class Shield : SimpleSpawn
{
    public override SpawnSpecialisation SpecialistationOfSpawn
    {
        get { return SpawnSpecialisation.Shield; }
    }

    public bool Hidden
    {
        get { return State == EntityState.Dead || SpawnOwner == null || !SpawnOwner.IsAlive; }
    }
}
