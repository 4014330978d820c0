/// <summary>
/// Start values of a jungle monster, read from the init data by monster name.
/// </summary>
[System.Serializable]
public class MonsterInitValues : MoveAttackerInitValues
{
    public MonsterInitValues()
    {
    }

    /// <summary>
    /// Starts from a copy of other values, such as a minion's, whose stats the caller then
    /// replaces.
    /// </summary>
    public MonsterInitValues(MoveAttackerInitValues source)
    {
        foreach (var field in typeof(MoveAttackerInitValues).GetFields())
        {
            if (!field.IsStatic)
                field.SetValue(this, field.GetValue(source));
        }
    }
}
