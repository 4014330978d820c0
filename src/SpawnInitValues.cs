/// <summary>
/// Start values of a skill's spawn, read from the init data by spawn name.
/// </summary>
[System.Serializable]
public class SpawnInitValues : MoveAttackerInitValues
{
    /// <summary>
    /// Seconds the spawn lives.
    /// </summary>
    public float lifeTime;
    public bool selfDestruct;
    /// <summary>
    /// The skill an attacking or moving spawn uses.
    /// </summary>
    public string skill;
    /// <summary>
    /// The spawn is parented to its creator and its position is local to it.
    /// </summary>
    public bool localPositionBound;
}
