using MFramework;
using UnityEngine;
using Xunit;

/// <summary>
/// AudioManager's volumes reach their categories, and what it plays plays for its clip's length.
/// </summary>
public class AudioTests
{
    public AudioTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.1f;
    }

    [Fact]
    public void VolumeReachesTheCategoryAndAPlayedEventEndsWithItsClip()
    {
        new GameObject("QualityManager").AddComponent<QualityManager>();
        GameObject audio = new GameObject("AudioManager");
        audio.SetActive(false);
        AudioManager manager = audio.AddComponent<AudioManager>();
        manager.categoryGUI = ScriptableObject.CreateInstance<AudioCategory>();
        manager.categoryMusic = ScriptableObject.CreateInstance<AudioCategory>();
        manager.categorySounds = ScriptableObject.CreateInstance<AudioCategory>();
        manager.categoryVoiceovers = ScriptableObject.CreateInstance<AudioCategory>();
        manager.categoryAnnouncer = ScriptableObject.CreateInstance<AudioCategory>();
        manager.emitterGUI = new GameObject("GUI").AddComponent<AudioEmitter>();
        manager.emitterMusic = new GameObject("Music").AddComponent<AudioEmitter>();
        manager.emitterSounds = new GameObject("Sounds").AddComponent<AudioEmitter>();
        manager.emitterAnnouncer = new GameObject("Announcer").AddComponent<AudioEmitter>();
        audio.SetActive(true);

        manager.VolumeSounds = 0.5f;
        Assert.Equal(0.5f, manager.categorySounds.GetVolumeScalar());

        AudioEvent click = ScriptableObject.CreateInstance<AudioEvent>();
        click.m_AudioClip = new AudioClip { length = 0.3f };
        manager.PlayGUI(click);
        Assert.True(manager.emitterGUI.GetIsPlaying(click));
        Assert.Same(manager.categoryGUI, click.m_AudioCategory);

        for (int i = 0; i < 4; i++)
            PlayerLoop.RunFrame();
        Assert.False(manager.emitterGUI.GetIsPlaying(click));
    }
}
