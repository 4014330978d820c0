/*
 * Shows a debug overlay with the average frame rate and, in multiplayer, lag, interpolation delay
 * and jitter as coloured labels. It is gated by the netstat debug option. Each averaged FPS value
 * is also written to the local Photon player's FpsValue, which propagates it to the room. Console
 * commands registered in Start show or hide the overlay through the GUI manager's hudFPS instance.
 */
using _GUI._Daikon.Core;

using Assets._Network.Tools;
using Assets._Debug;
using UnityEngine;

using _GUI._Daikon.HUD;

namespace _GUI._Daikon.HUD {

/// <summary>
/// Serializable pairing of a GameMode with a visibility flag.
/// </summary>
[System.Serializable]
public class HUDElementGameMode
{
  public GameMode GameMode;
  public bool Show;

  public HUDElementGameMode(GameMode gameMode, bool show)
  {
    GameMode = gameMode;
    Show = show;
  }
}

public class HUDFPS: HUDElement {
  public dfLabel FPSLabel;
  public dfLabel LagLabel;
  public dfLabel PingLabel;
  public dfLabel JitterLabel;

  /// <summary>
  /// Averaging window in seconds.
  /// </summary>
  public float updateInterval = 0.5f;
  private float accum;
  private int frames;
  private float timeleft;
  private float fps;

  // For debug only
  private bool _enabled = true;

  protected override void Start() {
    timeleft = updateInterval;

    DebugConsole.RegisterCommand("hidefps", HideFPS, new []{ "Hide FPS counter" });
    DebugConsole.RegisterCommand("showfps", ShowFPS, new []{ "Show FPS counter" });
    Clear();
    // The overlay starts hidden when netstat is off.
    if (!DebugManager.options[DebugOption.netstat])
    {
      Hide();
    }
  }


  protected void Clear()
  {
    FPSLabel.Text = string.Empty;
    PingLabel.Text = string.Empty;
    LagLabel.Text = string.Empty;
    JitterLabel.Text = string.Empty;
  }

  /// <summary>
  /// Turning netstat off clears the labels once and stops sampling. Turning it back on resumes
  /// sampling with whatever accum and timeleft were left. Show and Hide are not called here.
  /// </summary>
  private void Update() {

    if (_enabled)
    {
      if (!DebugManager.options[DebugOption.netstat])
      {
        _enabled = false;
        Clear();
        return;
      }

      UpdateFPS();
    }
    else
    {
      if (DebugManager.options[DebugOption.netstat])
      {
        _enabled = true;
      }
    }
  }

  private void UpdateFPS() {
    timeleft -= Time.deltaTime;
    // Each frame adds its instantaneous rate, timeScale/deltaTime. Example: 30 frames of 1/60 s at
    // timeScale 1 sum to 1800, and 1800 / 30 gives 60 FPS, shown green. Below 10 is red and below
    // 30 is yellow.
    accum += Time.timeScale / Time.deltaTime;
    ++frames;
    // Interval ended - update GUI text and start new interval
    if (timeleft <= 0.0) {
      fps = accum / frames;
      var textFPS = string.Format("FPS: {0:F0}", fps);

      FPSLabel.Text = textFPS;

      if (fps < 10)
      {
        FPSLabel.Color = Color.red;
      }
      else if (fps < 30)
      {
        FPSLabel.Color = Color.yellow;
      }
      else
      {
        FPSLabel.Color = Color.green;
      }

      timeleft = updateInterval;
      accum = 0.0f;
      frames = 0;

      if (Singleton<NetworkManager>.instance.isMultiplayer)
      {
        if (Singleton<NetworkManager>.instance.photonInstance != null)
          Singleton<NetworkManager>.instance.photonInstance.LocalPlayer.FpsValue = (int) fps;

        var lag = Singleton<NetworkManager>.instance.Lag;
        PingLabel.Text = string.Format("Lag: {0}", lag);
        // Lag above 300 is shown red, above 140 yellow, and otherwise white.
        if (lag > 140)
        {
          if (lag > 300)
          {
            PingLabel.Color = Color.red;
          }
          else
          {
            PingLabel.Color = Color.yellow;
          }
        }
        else
        {
          PingLabel.Color = Color.white;
        }


// InterpolationTimeLagInMilliseconds
        LagLabel.Text = string.Format("Delay: {0}", NetworkManager.InterpolationTimeLagInMilliseconds);
        LagLabel.Color = NetworkManager.connectionQuality.Buffer == BufferState.Extrapolate
          ? Color.yellow
          : Color.white;


        var jitter = NetworkManager.Jitter;
        JitterLabel.Text = string.Format("Jitter: {0}", jitter);
        if (jitter > 60)
        {
          JitterLabel.Color = Color.red;
        }
        else
        {
          JitterLabel.Color = Color.white;
        }

        // Default color if no information
        if (NetworkManager.connectionQuality.Buffer == BufferState.NoBuffer)
        {
          LagLabel.Color = Color.red;
          PingLabel.Color = Color.black;
          JitterLabel.Color = Color.black;
        }
      }
    }
  }


  /// <summary>
  /// Console handlers act on the global GUI instance rather than on this component, which is why
  /// they can be static.
  /// </summary>
  private static object HideFPS(string[] args) {
    GUIManager.instance.GameLayout.hudFPS.Hide();
    return string.Empty;
  }

  private static object ShowFPS(string[] args) {
    GUIManager.instance.GameLayout.hudFPS.Show();
    return string.Empty;
  }

}
}
