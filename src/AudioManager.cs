/*
 * Central audio control: it holds five audio categories and four fixed emitters for GUI, music,
 * sounds and announcer, applies the per-category volume settings, and runs a pool of managed
 * emitters for positional sounds. GUI, music and announcer events are looked up by code in the GUI
 * manager's menu or game layout and played on their fixed emitter. Positional sounds borrow an
 * emitter through DequeueAudioEmitterFromPool, which refuses low-priority requests as the pool
 * empties, and hand it back through EnqueueAudioEmitterToPool. While voice chat is flagged as
 * playing, the volume setters scale their categories down, and USpeakPlayingState scales the music
 * and sound emitters.
 */
using MFramework;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    #region Members
    public AudioCategory categoryGUI;
    public AudioCategory categoryMusic;
    public AudioCategory categorySounds;
    public AudioCategory categoryVoiceovers;
    public AudioCategory categoryAnnouncer;

    public AudioEmitter emitterGUI;
    public AudioEmitter emitterMusic;
    public AudioEmitter emitterSounds;
    public AudioEmitter emitterAnnouncer;

    public bool debugPooledEmitters;
    public int debugUpdate;

    /// <summary>
    /// The queue holds the free emitters, and the list holds every emitter created, free or in use.
    /// </summary>
    private System.Collections.Generic.Queue<AudioEmitterManaged> audioEmitterPool;
    private System.Collections.Generic.List<AudioEmitterManaged> audioEmitterList;
    /// <summary>
    /// Set once in InitAudioEmitterPool, this is the denominator of the availability check and the
    /// limit checked when emitters are returned.
    /// </summary>
    private int sizeOfPool;
    /// <summary>
    /// This is the divisor for priority, and with priorities 0 to 4, a request of priority 3 or
    /// more is never refused while any emitter is free.
    /// </summary>
    private const int maxPoolPriority = 4;

    public const float DefaultVolumeGUI = 1.0f;
    private float volumeGUI = DefaultVolumeGUI;
    public float VolumeGUI
    {
        get
        {
            return volumeGUI;
        }
        set
        {
            volumeGUI = value;

            // Both the fixed GUI emitter and the GUI category get the value, so GUI events follow
            // it.
            emitterGUI.SetVolumeScalar(volumeGUI);
            categoryGUI.SetVolumeScalar(volumeGUI);
        }
    }

    public const float DefaultVolumeMusic = 0.5f;
    private float volumeMusic = DefaultVolumeMusic;
    public float VolumeMusic
    {
        get
        {
            return volumeMusic;
        }
        set
        {
            volumeMusic = value;

            emitterMusic.SetVolumeScalar(volumeMusic);
            categoryMusic.SetVolumeScalar(volumeMusic);
            // While voice chat plays, the category is set again at the reduced level, e.g. 0.8
            // becomes 0.2 with the 0.25 factor, while the emitter keeps the full value.
            if (uSpeakIsPlaying)
                categoryMusic.SetVolumeScalar(volumeMusic * uSpeakChangeVolumeFactor);
        }
    }

    public const float DefaultVolumeSounds = 0.9f;
    private float volumeSounds = DefaultVolumeSounds;
    public float VolumeSounds
    {
        get
        {
            return volumeSounds;
        }
        set
        {
            volumeSounds = value;

            emitterSounds.SetVolumeScalar(volumeSounds);
            categorySounds.SetVolumeScalar(volumeSounds);
            if (uSpeakIsPlaying)
                categorySounds.SetVolumeScalar(volumeSounds * uSpeakChangeVolumeFactor);
        }
    }

    public const float DefaultVolumeVoiceovers = 1.0f;
    private float volumeVoiceovers = DefaultVolumeVoiceovers;
    public float VolumeVoiceovers
    {
        get
        {
            return volumeVoiceovers;
        }
        set
        {
            volumeVoiceovers = value;

            // Voiceovers have no fixed emitter here, so only the category scalar is set.
            categoryVoiceovers.SetVolumeScalar(volumeVoiceovers);
            if (uSpeakIsPlaying)
                categoryVoiceovers.SetVolumeScalar(volumeVoiceovers * uSpeakChangeVolumeFactor);
        }
    }

    public const float DefaultVolumeAnnouncer = 0.9f;
    private float volumeAnnouncer = DefaultVolumeAnnouncer;
    public float VolumeAnnouncer
    {
        get
        {
            return volumeAnnouncer;
        }
        set
        {
            volumeAnnouncer = value;

            emitterAnnouncer.SetVolumeScalar(volumeAnnouncer);
            categoryAnnouncer.SetVolumeScalar(volumeAnnouncer);
            if (uSpeakIsPlaying)
                categoryAnnouncer.SetVolumeScalar(volumeAnnouncer * uSpeakChangeVolumeFactor);
        }
    }

    public const float DefaultVolumeuSpeak = 1.0f;
    private float volumeuSpeak = DefaultVolumeuSpeak;
    public float VolumeuSpeak
    {
        get
        {
            return volumeuSpeak;
        }
        set
        {
            // The value is only stored, and nothing in this class applies it.
            volumeuSpeak = value;
        }
    }

    [HideInInspector]
    public Transform trans;
    #endregion

    #region Methods
    protected override void Awake()
    {
        base.Awake();
        // An instance that is not the singleton skips the rest of initialization.
        if (instance != this)
            return;

        this.trans = transform;

        // Set default volume
        this.VolumeGUI = DefaultVolumeGUI;
        this.volumeMusic = DefaultVolumeMusic;
        this.volumeSounds = DefaultVolumeSounds;
        this.volumeAnnouncer = DefaultVolumeAnnouncer;

        // Emission manager
        InitAudioEmitterPool();
    }

    public void PlayGUI(GUIAudioEventCode code)
    {
        AudioEvent audioEvent = null;
        // When both layouts exist, the game layout is looked up last and its event replaces the
        // menu layout's.
        if (PersistentSingleton<GUIManager>.instance.MenuLayout != null && PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents != null)
            audioEvent = PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents.GetGUIAudioEvent(code);
        if (PersistentSingleton<GUIManager>.instance.GameLayout != null && PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents != null)
            audioEvent = PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents.GetGUIAudioEvent(code);

        // A code with no event in either layout leaves null, which PlayGUI(AudioEvent) ignores.
        PlayGUI(audioEvent);
    }

    public void PlayGUI(AudioEvent audioEvent)
    {
        if (audioEvent == null)
            return;
        // The category is overwritten on each play so that GUI volume applies to this event.
        audioEvent.m_AudioCategory = categoryGUI;
        emitterGUI.Play(audioEvent);
    }

    public void PlayMusic(MusicAudioEventCode code)
    {
        AudioEvent audioEvent = null;
        if (PersistentSingleton<GUIManager>.instance.MenuLayout != null && PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents != null)
            audioEvent = PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents.GetMusicAudioEvent(code);
        if (PersistentSingleton<GUIManager>.instance.GameLayout != null && PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents != null)
            audioEvent = PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents.GetMusicAudioEvent(code);
        if (audioEvent == null)
            return;
        audioEvent.m_AudioCategory = categoryMusic;
        emitterMusic.Play(audioEvent);
    }

    public void PlayAnnouncer(AnnouncerAudioEventCode code)
    {
        AudioEvent audioEvent = null;
        if (PersistentSingleton<GUIManager>.instance.GameLayout != null && PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents != null)
            audioEvent = PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents.GetAnnouncerAudioEvent(code);
        if (audioEvent == null)
            return;
        audioEvent.m_AudioCategory = categoryAnnouncer;
        emitterAnnouncer.Play(audioEvent);
    }


    public bool IsGUIPlaying(GUIAudioEventCode code)
    {
        // Here the menu layout is checked first and returns at once, so with both layouts present
        // the menu layout's event is the one tested.
        if (PersistentSingleton<GUIManager>.instance.MenuLayout != null && PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents != null)
            return emitterGUI.GetIsPlaying(PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents.GetGUIAudioEvent(code));
        if (PersistentSingleton<GUIManager>.instance.GameLayout != null && PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents != null)
            return emitterGUI.GetIsPlaying(PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents.GetGUIAudioEvent(code));
        return false;
    }

    public bool IsMusicPlaying(MusicAudioEventCode code)
    {
        if (PersistentSingleton<GUIManager>.instance.MenuLayout != null && PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents != null)
            return emitterMusic.GetIsPlaying(PersistentSingleton<GUIManager>.instance.MenuLayout.AudioEvents.GetMusicAudioEvent(code));
        if (PersistentSingleton<GUIManager>.instance.GameLayout != null && PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents != null)
            return emitterMusic.GetIsPlaying(PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents.GetMusicAudioEvent(code));
        return false;
    }

    public bool IsAnnouncerPlaying(AnnouncerAudioEventCode code)
    {
        // Announcer events are only looked up in the game layout, so without one nothing counts as
        // playing.
        if (PersistentSingleton<GUIManager>.instance.GameLayout != null && PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents != null)
            return emitterAnnouncer.GetIsPlaying(PersistentSingleton<GUIManager>.instance.GameLayout.AudioEvents.GetAnnouncerAudioEvent(code));
        return false;
    }

    private bool uSpeakIsPlaying;
    /// <summary>
    /// This is the fraction of the stored volume used while voice chat plays.
    /// </summary>
    private float uSpeakChangeVolumeFactor = .25f;
    /// <summary>
    /// Repeated calls with the same state return early: 0.25 of the stored setting on start, then
    /// the stored setting itself on stop restores the volume.
    /// </summary>
    public void USpeakPlayingState(bool isPlaying)
    {
        if (isPlaying == uSpeakIsPlaying)
            return;
        uSpeakIsPlaying = isPlaying;

        // For example, music at 0.5 goes to 0.125 when voice chat starts and back to 0.5 when it
        // stops.
        float f = uSpeakChangeVolumeFactor;
        if (!isPlaying)
            f = 1f;

        // Scales the stored setting, so a volume change made while voice chat plays ends at
        // the stored setting when it ends.
        emitterMusic.SetVolumeScalar(volumeMusic * f);
        emitterSounds.SetVolumeScalar(volumeSounds * f);
        if (!isPlaying)
        {
            // On stop the categories return to their stored settings, undoing any reduction a
            // volume setter applied during voice chat.
            categoryMusic.SetVolumeScalar(volumeMusic);
            categorySounds.SetVolumeScalar(volumeSounds);
            categoryVoiceovers.SetVolumeScalar(volumeVoiceovers);
            categoryAnnouncer.SetVolumeScalar(volumeAnnouncer);
        }
    }

    #region Emission Control
    private void InitAudioEmitterPool()
    {
        // Quality above Med gives a pool of 20 emitters, otherwise 10.
        sizeOfPool = ((int)Singleton<QualityManager>.instance.GameQuality > (int)Quality.Med) ? 20 : 10;
        audioEmitterPool = new System.Collections.Generic.Queue<AudioEmitterManaged>();
        audioEmitterList = new System.Collections.Generic.List<AudioEmitterManaged>();

        for (int i = 0; i < sizeOfPool; i++)
        {
            AudioEmitterManaged ae = AudioEmitterManaged.CreateNew();
            audioEmitterList.Add(ae);
            // Each new emitter starts free in the queue and is also tracked in the list exposed by
            // AudioEmitterList.
            EnqueueAudioEmitterToPool(ae);
        }
    }

    

    public AudioEmitterManaged DequeueAudioEmitterFromPool(AudioEmissionCategory category, bool isLocalEmission, Vector3 predictedPosition)
    {
        // An emitter is refused when the used share of the pool exceeds (priority + 1) / 4. For
        // example, with a pool of 10 and 6 free, the used share is 0.4, so priority 0 (0.25) gets
        // null while priority 1 (0.5) gets an emitter. An empty pool always gives null.
        int priority = CalcEmissionPoolPriority(category, isLocalEmission, predictedPosition);

        float availabilityFactor = (float)audioEmitterPool.Count / (float)sizeOfPool;
        float priorityFactor = (priority + 1f) / (float)maxPoolPriority;
        
        if(1 - availabilityFactor > priorityFactor || audioEmitterPool.Count == 0)
            return null;

        AudioEmitterManaged ae = audioEmitterPool.Dequeue();
        // Clearing IsEnqueued lets EnqueueAudioEmitterToPool accept this emitter back later.
        ae.IsEnqueued = false;
        return ae;
    }

    public void EnqueueAudioEmitterToPool(AudioEmitterManaged ae)
    {
        // An emitter already in the queue is not added again, so repeated returns of one emitter
        // count once.
        if (ae.IsEnqueued)
            return;

        audioEmitterPool.Enqueue(ae);
        ae.IsEnqueued = true;

        if (audioEmitterPool.Count > sizeOfPool)
            Debug.LogError("Too many objects in pool");
    }

    public int CalcEmissionPoolPriority(AudioEmissionCategory category, bool isLocalEmission, Vector3 predictedPosition)
    {
        // For example, a non-local SFX within 10 units scores 2, and a local SFX far away scores
        // 3.
        int priority = 0;

        // Is local observed player emission: max priority.
        if (isLocalEmission)
            priority += 2;

        // Is SFX: good priority
        if (category == AudioEmissionCategory.SFX)
            priority += 1;

        // Is near camera: one more priority point.
        Vector3 cameraPosition = HeightMap.CalcPositionWithHeight(Singleton<CameraController>.instance.trans.position);
        // Both points pass through HeightMap.CalcPositionWithHeight before the distance is
        // measured, so camera and source are compared the same way.
        Vector3 sourcePosition = HeightMap.CalcPositionWithHeight(predictedPosition);
        float distance = (cameraPosition - sourcePosition).magnitude;
        if (distance < 10)
            priority += 1;

        // Max value: 4

        return priority;
    }

    public System.Collections.Generic.Queue<AudioEmitterManaged> AudioEmitterPool
    {
        get
        {
            return audioEmitterPool;
        }
    }

    public AudioEmitterManaged PlaySpecialEvent(Assets._Controllable.BasicEntity.IEntityControllable owner, AudioEvent audioEvent, Vector3 position, float time = float.PositiveInfinity)
    {
        // This returns null when the pool refuses the request, so callers must check, and with the
        // default time no timed stop is set.
        AudioEmitterManaged ae = AudioEmitterManaged.TryGetFromPool(AudioEmissionCategory.SFX, IsLocalSound(owner), position);
        if (ae == null)
            return null;

        ae.SetPosition(position);
        ae.Play(audioEvent);
        if (time != float.PositiveInfinity)
            ae.TimedStop(time);

        return ae;
    }

    public AudioEmitterManaged PlaySpecialEvent(Assets._Controllable.BasicEntity.IEntityControllable owner, AudioEvent audioEvent, Transform target, float time = float.PositiveInfinity)
    {
        // It works like the position overload, but the emitter follows the target, and the
        // priority distance uses the target's current position.
        AudioEmitterManaged ae = AudioEmitterManaged.TryGetFromPool(AudioEmissionCategory.SFX, IsLocalSound(owner), target.position);
        if (ae == null)
            return null;

        ae.SetTarget(target, false);
        ae.Play(audioEvent);
        if (time != float.PositiveInfinity)
            ae.TimedStop(time);

        return ae;
    }

    private bool IsLocalSound(Assets._Controllable.BasicEntity.IEntityControllable owner)
    {
        var c = Singleton<Assets._Manager.PlayerManager>.instance.LocalHero;
        // With no local hero, every owner counts as local, and otherwise only the owner whose Id
        // matches the local hero's.
        return c == null || c.Id == owner.Id;
    }

    #endregion


    #region /* DEBUG */
    void OnDrawGizmos() {
        if (!debugPooledEmitters || audioEmitterPool == null)
            return;

        debugUpdate++;

        Gizmos.color = Color.gray;
        // A gray sphere of radius 2 is drawn at each free emitter, and emitters in use are not in
        // the queue, so they are not drawn.
        foreach (var item in audioEmitterPool)
        {
            Gizmos.DrawWireSphere(item.transform.position, 2f);
        }
	}
    
    public System.Collections.Generic.List<AudioEmitterManaged> AudioEmitterList
    {
        get
        {
            return audioEmitterList;
        }
    }
    #endregion /* DEBUG */
    #endregion
}
