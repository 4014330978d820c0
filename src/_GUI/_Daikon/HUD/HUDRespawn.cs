/*
 * Shows a respawn countdown. ShowRespawn records the latest time and, if the panel is hidden,
 * shows it and starts Display, which ticks once per second. Later ShowRespawn calls, which
 * HUDPlayer makes every frame while its hero is dead, only stage newTimeInSeconds. Display adopts
 * a staged value on the next tick when it differs from the counter; otherwise the counter drops by
 * one. The loop ends at zero, when play stops or when the selected hero is alive again, and then
 * hides the panel.
 */
using System;
using System.Collections;
using Assets._Controllable.BasicEntity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace _GUI._Daikon.HUD
{
  public class HUDRespawn : HUDElement
  {
   
    private const float TimeTick = 1f;

    public dfLabel counterLabel;
    public dfButton shopButton;

    private int timeInSeconds;
    private int newTimeInSeconds;


	  protected override void Start()
    {
      this.Hide();
    }

    public void ShowRespawn(float time)
    {
      newTimeInSeconds = (int)time;
      if (!IsVisible)
      {
        timeInSeconds = (int)time;
        // -1 marks that no value is staged; Display adopts only values of 0 or more.
        newTimeInSeconds = -1;
        this.Show();
        StartCoroutine(this.Display());
      }

      if (!PersistentSingleton<GUIManager>.instance.GameLayout.HUDSummary.IsVisible)
      {
        shopButton.Show();
      }

    }

    private IEnumerator Display()
    {
      while (timeInSeconds > 0 && GameStateManager.Current.Type == GameStateType.PlayingGame)
      {
        SetupTime(timeInSeconds);

        if (Mathf.FloorToInt(timeInSeconds) == 1)
        {
          if (!AudioManager.instance.IsGUIPlaying(GUIAudioEventCode.HERO_RESURRECT))
            AudioManager.instance.PlayGUI(GUIAudioEventCode.HERO_RESURRECT);
        }

        yield return new WaitForSeconds(TimeTick);

        if (newTimeInSeconds >= 0 && newTimeInSeconds != timeInSeconds)
        {
          timeInSeconds = newTimeInSeconds;
          newTimeInSeconds = -1;
        }
        else
        {
          timeInSeconds--;  
          newTimeInSeconds = -1;
        }

        IHeroControllable hero = PersistentSingleton<GUIManager>.instance.GameLayout.HudPlayer.SelectedHero;
        if (hero != null && hero.State != EntityState.Dead)
        {
          break;
        }

      }

      this.Hide();
    }

    private void SetupTime(int time)
    {
      this.counterLabel.Text = Mathf.FloorToInt(time).ToString();
    }
}
}
