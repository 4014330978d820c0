/// <summary>
/// Marks a point as ConquestPoint or Lever; ConquestPoint is the zero default.
/// </summary>
public enum ConquestPointType
{
    ConquestPoint,
    Lever
}
