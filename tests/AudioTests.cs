/*
 * Checks that a GUI sound played through the shared AudioManager takes the manager's GUI category
 * and is no longer playing once enough frames have passed to cover its clip's length.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// What AudioManager plays takes its channel's category and plays for its clip's length.
/// </summary>
public class AudioTests
{
    public AudioTests()
    {
        // Resetting the loop and fixing the step gives each test the same frame timing whatever
        // ran before.
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.1f;
    }

    [Fact]
    public void PlayedEventTakesItsCategoryAndEndsWithItsClip()
    {
        GuiScene.MainScene();
        AudioManager manager = AudioManager.instance;

        AudioEvent click = ScriptableObject.CreateInstance<AudioEvent>();
        click.m_AudioClip = new AudioClip { length = 0.3f };
        manager.PlayGUI(click);
        Assert.True(manager.emitterGUI.GetIsPlaying(click));
        Assert.Same(manager.categoryGUI, click.m_AudioCategory);

        // With the 0.1 step, four frames cover 0.4 of time, which is past the 0.3 clip length.
        for (int i = 0; i < 4; i++)
            PlayerLoop.RunFrame();
        Assert.False(manager.emitterGUI.GetIsPlaying(click));
    }
}
