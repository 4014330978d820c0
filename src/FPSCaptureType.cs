/// <summary>
/// Three FPS capture categories; InGameBattle is 0 and therefore the default.
/// </summary>
public enum FPSCaptureType
{
    InGameBattle,
    InGamePeace,
    InGameAvg
}
