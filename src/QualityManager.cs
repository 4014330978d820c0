using UnityEngine;

/// <summary>
/// Decides the game's graphics quality (the one forced in the settings, else what the device can
/// take) and the DPI the game renders at, and keeps the screen size the game started with.
/// </summary>
public class QualityManager : Singleton<QualityManager>
{
    private const string ForceQualityKey = "ForceQuality";
    private const string LastDpiKey = "lastDpi";

    public static int StartScreenWidth;
    public static int StartScreenHeight;
    public static int LastDpi;

    public bool Inited { get; private set; }

    public Quality GameQuality { get; private set; }

    /// <summary>
    /// Quality of the downloaded assets, of which there are only two sets.
    /// </summary>
    public Quality AssetQuality
    {
        get { return CalcAssetQuality(GameQuality); }
    }

    /// <summary>
    /// A saved DPI is applied again at start.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        StartScreenWidth = Screen.width;
        StartScreenHeight = Screen.height;
        ReComputeQuality();
        if (PlayerPrefs.HasKey(LastDpiKey))
            SetDpi(PlayerPrefs.GetInt(LastDpiKey));
        Inited = true;
    }

    public static Quality CalcAssetQuality(Quality quality)
    {
        return quality >= Quality.Hi ? Quality.Hi : Quality.Lo;
    }

    public void ReComputeQuality()
    {
        Quality quality;
        if (!GetLastQuality(out quality))
            quality = QualityCalculator.CalcQualityForCurrentDevice();
        GameQuality = quality;
        QualitySettings.SetQualityLevel((int)quality);
    }

    /// <summary>
    /// False when no quality is forced; a stored -1 means none is.
    /// </summary>
    public bool GetLastQuality(out Quality quality)
    {
        int forced = PlayerPrefs.GetInt(ForceQualityKey, -1);
        quality = (Quality)Mathf.Max(forced, 0);
        return forced >= 0;
    }

    public float GetCalculatedDpi()
    {
        return QualityCalculator.CalcDpiForCurrentDevice(GameQuality, StartScreenWidth, StartScreenHeight);
    }

    /// <summary>
    /// Renders at the given DPI by scaling the start resolution: half the device DPI is half the
    /// width and height.
    /// </summary>
    public void SetDpi(int dpi)
    {
        LastDpi = dpi;
        if (Screen.dpi <= 0f)
            return;
        float scale = dpi / Screen.dpi;
        Screen.SetResolution((int)(StartScreenWidth * scale), (int)(StartScreenHeight * scale), true);
    }

    public void SaveLastDpi(int dpi)
    {
        PlayerPrefs.SetInt(LastDpiKey, dpi);
        PlayerPrefs.Save();
    }
}
