/*
 * Maps GUI, music and announcer event codes to AudioEvent assets through three serialized arrays
 * filled in the inspector, and plays GUI sounds for control callbacks. The two button handlers
 * pass a control's tap settings and a fallback code to PlayGUIAudioEvent. It either resolves the
 * event through GetGUIAudioEvent or uses the control's own asset, then hands it to
 * AudioManager.instance.PlayGUI. The music array can be replaced at runtime, as UIGameLayout does
 * when it loads map music.
 */
using UnityEngine;

public class AudioEvents : MonoBehaviour
{
    [System.Serializable]
    public class GUIEvent
    {
        public GUIAudioEventCode audioCode;
        public AudioEvent audioEvent;
    }

    [System.Serializable]
    public class MusicEvent
    {
        public MusicAudioEventCode audioCode;
        public AudioEvent audioEvent;
    }

    [System.Serializable]
    public class AnnouncerEvent
    {
        public AnnouncerAudioEventCode audioCode;
        public AudioEvent audioEvent;
    }
    
    public GUIEvent[] eventsGUI;
    public MusicEvent[] eventsMusic;
    public AnnouncerEvent[] eventsAnnouncer;

    /// <summary>
    /// Scans the array in order, so when two entries share a code the first one wins, and returns
    /// null when no entry matches; the music and announcer lookups below work the same way.
    /// </summary>
    public AudioEvent GetGUIAudioEvent(GUIAudioEventCode code)
    {
        foreach (var item in eventsGUI)
        {
            if (item.audioCode == code)
            {
                return item.audioEvent;
            }
        }
        return null;
    }

    public AudioEvent GetMusicAudioEvent(MusicAudioEventCode code)
    {
        foreach (var item in eventsMusic)
        {
            if (item.audioCode == code)
            {
                return item.audioEvent;
            }
        }
        return null;
    }

    public AudioEvent GetAnnouncerAudioEvent(AnnouncerAudioEventCode code)
    {
        foreach (var item in eventsAnnouncer)
        {
            if (item.audioCode == code)
            {
                return item.audioEvent;
            }
        }
        return null;
    }

    /// <summary>
    /// Tap and select both read the control's TapAudioEvent settings and differ only in the
    /// fallback code that a Global control resolves to.
    /// </summary>
    public void OnButtonTapped(dfControl control, dfMouseEventArgs mouseEvent)
    {
        PlayGUIAudioEvent(control.TapAudioEvent, control.TapAudioEventCode, control.TapAudioEventType, GUIAudioEventCode.BUTTON_TAP);
    }

    public void OnButtonSelected(dfControl control, dfMouseEventArgs mouseEvent)
    {
        PlayGUIAudioEvent(control.TapAudioEvent, control.TapAudioEventCode, control.TapAudioEventType, GUIAudioEventCode.BUTTON_SELECT);                     
    }

    /// <summary>
    /// Global plays the fallback code and Custom looks up the control's own code in eventsGUI.
    /// CustomFile plays the control's AudioEvent directly. Any other type, or a lookup that finds
    /// nothing, plays no sound.
    /// </summary>
    private void PlayGUIAudioEvent(AudioEvent guiAudioEvent, GUIAudioEventCode guiAudioEventCode, GUIAudioEventType guiAudioEventType, GUIAudioEventCode defaultGUIAudioEventCode)
    {
        AudioEvent e = null;
        if (guiAudioEventType == GUIAudioEventType.Global)
        {
            e = GetGUIAudioEvent(defaultGUIAudioEventCode);
        }
        else if (guiAudioEventType == GUIAudioEventType.Custom)
        {
            e = GetGUIAudioEvent(guiAudioEventCode);
        }
        else if (guiAudioEventType == GUIAudioEventType.CustomFile)
        {
            e = guiAudioEvent;
        }

        if (e == null)
        {
            return;
        }

        AudioManager.instance.PlayGUI(e);
    }
}
