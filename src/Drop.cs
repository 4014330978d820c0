using Assets._Controllable.BasicEntity;

/// <summary>
/// A chest left by a killed target (see Drops); dropName names what it holds.
/// </summary>
public class Drop : Entity
{
    public string dropName;

    public override void Awake()
    {
        base.Awake();
        EntityType = EType.Drop;
    }
}
