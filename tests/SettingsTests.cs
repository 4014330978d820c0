using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// The settings menu as the menu layout holds it: its sliders reach the audio and vibration
/// managers, and applying it switches the language (downloaded from the content server into the
/// GUI's language manager), the DPI and the quality.
/// </summary>
public class SettingsTests : IDisposable
{
    private readonly int width = Screen.width, height = Screen.height;
    private readonly ContentServer content;
    private readonly UIPopup popup;
    private readonly dfLanguageManager gui;
    private UISettingsMenu menu;

    public SettingsTests()
    {
        PlayerLoop.Reset();
        PlayerPrefs.SetInt("ForceQuality", (int)Quality.VeryHi);
        // A downloaded language file is taken only when it is longer than 90000 characters.
        var german = new StringBuilder("KEY,DE\nGREETING,Hallo\n");
        for (int i = 0; german.Length <= 90000; i++)
            german.Append("TEXT_" + i + ",Text " + i + "\n");
        content = GuiScene.Content(new Dictionary<string, string>
        {
            { "moba/gamedata/languages8/languagesAvailable.csv", "EN\nDE\nFR" },
            { "moba/gamedata/languages8/EN.csv", "KEY,EN\nGREETING,Hello\n" },
            { "moba/gamedata/languages8/DE.csv", german.ToString() },
        });

        GuiScene.MainScene();
        gui = DontDestroyGUI.instance.GetComponent<dfLanguageManager>();
        popup = GuiScene.Popup();
        // The language the updater loads at the start.
        LanguageManager.instance.LoadLanguages = true;
        LanguageManager.instance.LoadLangauge(false, dfLanguageCode.EN);
        GuiScene.RunUntil(() => LanguageManager.instance.availableLanguages.Count == 3 && gui.CurrentLanguage == dfLanguageCode.EN);
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        content.Dispose();
        new GameObject("GUI").AddComponent<dfLanguageManager>().LoadLanguage(dfLanguageCode.None, string.Empty);
        PlayerLoop.Reset();
        NetworkManager.isOfflineMode = false;
        Screen.SetResolution(width, height, true);
        QualityManager.LastDpi = 0;
        foreach (string key in new[] { "ForceQuality", "VolumeMusic", "VolumeSounds", VibrationManager.vibrationPrefsName, "ForcedLanguage", "lastDpi", "LanguagesAvailable", "EN.csv", "DE.csv" })
            PlayerPrefs.DeleteKey(key);
        PlayerPrefs.Save();
    }

    // The settings menu with its sliders and language flags, shown as the menu manager brings it in.
    private UISettingsMenu Show()
    {
        var layout = new GameObject("MenuLayout");
        var holder = new GameObject("SettingsMenu");
        holder.SetActive(false);
        holder.transform.parent = layout.transform;
        holder.AddComponent<dfPanel>();
        menu = holder.AddComponent<UISettingsMenu>();
        UISettingsMenuSectionNavigation navigation = holder.AddComponent<UISettingsMenuSectionNavigation>();
        navigation.advertsCheckbox = GuiScene.Child<dfCheckbox>(menu, "Ads");
        navigation.advertsCheckbox.gameObject.AddComponent<UISectionControl>();
        menu.AdsPanel = navigation.advertsCheckbox;
        menu.qualityPanel = GuiScene.Child<dfPanel>(menu, "Quality");
        menu.screenPanel = GuiScene.Child<dfPanel>(menu, "Screen");
        menu.qualitySlider = GuiScene.Child<dfSlider>(menu.qualityPanel, "QualitySlider");
        menu.screenSlider = GuiScene.Child<dfSlider>(menu.screenPanel, "ScreenSlider");
        menu.vibeSlider = GuiScene.Child<dfSlider>(menu, "VibeSlider");
        menu.musicSlider = GuiScene.Child<dfSlider>(menu, "MusicSlider");
        menu.soundsSlider = GuiScene.Child<dfSlider>(menu, "SoundsSlider");
        menu.settingSliders = new List<dfSlider> { menu.qualitySlider, menu.vibeSlider, menu.screenSlider, menu.musicSlider, menu.soundsSlider };
        menu.settingHighlights = new List<dfControl>();
        menu.SettingsFlowLayout = GuiScene.Child<dfPanelFlowLayout>(menu, "Settings");
        menu.FlagsParentPanel = GuiScene.Child<dfPanel>(menu, "Flags");
        menu.FlagsParentLayout = menu.FlagsParentPanel.gameObject.AddComponent<dfPanelFlowLayout>();
        GameObject flag = PlayerLoop.CreatePrefab("FlagItem");
        flag.AddComponent<dfPanel>();
        SettingsFlagItem item = flag.AddComponent<SettingsFlagItem>();
        flag.AddComponent<UISectionControl>();
        item.selectRibbon = GuiScene.Child<dfSprite>(item, "Ribbon");
        item.selectCircle = GuiScene.Child<dfSprite>(item, "Circle");
        item.flag = GuiScene.Child<dfSprite>(item, "Flag");
        menu.FlagItemPrefab = flag;
        holder.SetActive(true);
        PlayerLoop.RunFrame();
        menu.Show();
        return menu;
    }

    private SettingsFlagItem Flag(string language)
    {
        return menu.flagItems.Single(f => f.language == language);
    }

    // Music and sound volumes reach the audio manager's channels and the vibration mode its manager;
    // applying with another language's flag selected loads that language into the GUI, and the
    // DPI and the quality chosen are applied and kept.
    [Fact]
    public void SlidersReachTheirManagersAndApplySwitchesLanguageDpiAndQuality()
    {
        Show();
        Assert.Equal(new[] { "EN", "DE", "FR" }, menu.flagItems.Select(f => f.language));
        Assert.Same(Flag("EN"), menu.selectedFlagItem);

        menu.OnMusicValueChanged(menu.musicSlider, 0.6f);
        menu.OnSoundValueChanged(menu.soundsSlider, 0.5f);
        menu.OnVibeValueChanged(menu.vibeSlider, (float)VibrationMode.StunOnly);
        Assert.Equal(0.3f, AudioManager.instance.categoryMusic.GetVolumeScalar(), 3);
        Assert.Equal(0.45f, AudioManager.instance.categorySounds.GetVolumeScalar(), 3);
        Assert.Equal(0.5f, AudioManager.instance.categoryGUI.GetVolumeScalar(), 3);
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("VolumeMusic"));
        Assert.Equal(VibrationMode.StunOnly, VibrationManager.instance.VibratingMode);

        Flag("DE").OnMouseUp(null, null);
        menu.screenSlider.Value = 0.5f;
        menu.qualitySlider.Value = 0;
        menu.OnApply(null, null);
        GuiScene.RunUntil(() => gui.CurrentLanguage == dfLanguageCode.DE && !popup.IsVisible && PlayerPrefs.GetInt("ForceQuality") == (int)Quality.Hi);

        Assert.Equal(dfLanguageCode.DE, gui.CurrentLanguage);
        Assert.Equal("Hallo", dfLanguageManager.GetValue("GREETING"));
        Assert.Equal("DE", PlayerPrefs.GetString("ForcedLanguage"));
        Assert.Equal((int)(Screen.dpi * 0.5f), QualityManager.LastDpi);
        Assert.Equal(QualityManager.LastDpi, PlayerPrefs.GetInt("lastDpi"));
        Assert.Equal(Quality.Hi, QualityManager.instance.GameQuality);
        Assert.False(popup.IsVisible);
    }

    // Offline, a language whose file was never downloaded can't be chosen: the popup says so, the
    // current language's flag is selected again and nothing else is applied.
    [Fact]
    public void OfflineALanguageNeverDownloadedIsRefused()
    {
        Show();
        NetworkManager.isOfflineMode = true;
        Flag("FR").OnMouseUp(null, null);
        menu.screenSlider.Value = 0.5f;
        menu.OnApply(null, null);

        Assert.Equal(UIPopup.PopupType.CANT_CHANGE_LANGUAGE_OFFLINE, popup.CurrentPopupType);
        Assert.True(popup.IsVisible);
        Assert.Same(Flag("EN"), menu.selectedFlagItem);
        Assert.Equal(dfLanguageCode.EN, gui.CurrentLanguage);
        Assert.False(PlayerPrefs.HasKey("lastDpi"));
    }

    // A quality of the other asset set needs the assets downloaded again, so it is asked first;
    // declining puts the slider back and keeps the quality.
    [Fact]
    public void QualityOfTheOtherAssetSetIsAskedFirstAndDecliningKeepsIt()
    {
        PlayerPrefs.SetInt("ForceQuality", (int)Quality.Hi);
        QualityManager.instance.ReComputeQuality();
        Show();
        Assert.Equal(1f, menu.qualitySlider.Value);
        menu.qualitySlider.Value = 0;
        menu.OnApply(null, null);

        Assert.Equal(UIPopup.PopupType.ASSETS_REDOWNLOAD, popup.CurrentPopupType);
        Assert.True(dfInputManager.ClickControl(popup.Dialog.buttonRight));
        Assert.Equal(1f, menu.qualitySlider.Value);
        Assert.Equal((int)Quality.Hi, PlayerPrefs.GetInt("ForceQuality"));
        Assert.Equal(Quality.Hi, QualityManager.instance.GameQuality);
    }
}
