/*
 * Keeps a pooled audio emitter that either follows a target transform or stays at a set position,
 * and returns it to the AudioManager pool when it stops. Stopping always means deactivating the
 * GameObject. OnDisable then stops the AudioEmitter, enqueues this object back into the pool and
 * fires onPlayingStop once. Update deactivates the object when playback ends or the followed
 * target is lost. Dequeuing through IsEnqueued or calling Play reactivates the object for reuse.
 */
using System;
using System.Collections;
using UnityEngine;

public class AudioEmitterManaged : MonoBehaviour
{
    private AudioEmitter audioEmitter;
    private bool playAfterLoseTarget = false;
    private Transform target;
    private bool hadTarget = false;

    private Transform trans;
    public event Action onPlayingStop;

    static int poolCounter = 0;
    private bool isEnqueued = false;

    public static AudioEmitterManaged CreateNew()
    {
        // The static counter gives each new emitter GameObject a distinct name suffix.
        GameObject go = new GameObject("AudioEmitterManaged" + poolCounter++);
        return go.AddComponent<AudioEmitterManaged>();
    }

    public static AudioEmitterManaged TryGetFromPool(AudioEmissionCategory category, bool isLocalEmission, Vector3 predictedPosition)
    {
        return Singleton<AudioManager>.instance.DequeueAudioEmitterFromPool(category, isLocalEmission, predictedPosition);
    }

    void Awake()
    {
        trans = transform;
        audioEmitter = gameObject.AddComponent<AudioEmitter>();
        // Interrupt play mode is set once here and kept across every reuse from the pool.
        audioEmitter.m_PlayMode = global::AudioEmitter.PlayMode.Interrupt;
        trans.parent = Singleton<AudioManager>.instance.trans;
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (target == null || !target.gameObject.activeSelf)
        {
            // && binds tighter than ||, so this stops when a lost target was not meant to keep
            // playing, or whenever playback has ended. After SetPosition, hadTarget is false, so
            // the sound runs to its end.
            if (hadTarget && !playAfterLoseTarget || !audioEmitter.GetIsPlaying())
            {
                StopPlaying();
            }
            return;
        }

        if (!audioEmitter.GetIsPlaying())
        {
            StopPlaying();
            return;
        }

        // The emitter follows the target only while the target is active and audio is still
        // playing.
        trans.position = target.position;
    }

    public void SetTarget(Transform target, bool playAfterLoseTarget = false)
    {
        this.target = target;
        this.playAfterLoseTarget = playAfterLoseTarget;
        hadTarget = true;
    }

    public void SetPosition(Vector3 pos)
    {
        this.trans.position = pos;
        // Clearing hadTarget keeps Update from treating the missing target as lost and stopping
        // early.
        hadTarget = false;
    }

    public void Play(AudioEvent ae)
    {
        // This only warns, and playback still goes ahead.
        if (IsEnqueued)
            Debug.LogWarning("First you should dequeue emitter from pool " + name, this);

        if (!this.gameObject.activeSelf)
            this.gameObject.SetActive(true);

        audioEmitter.Play(ae);
    }

    public void StopPlaying(AudioEvent ae)
    {
        if (IsPlaying(ae))
            StopPlaying();
    }

    public void StopPlaying()
    {
        if (this.gameObject.activeSelf)
            this.gameObject.SetActive(false);
    }

    public void TimedStop(float time)
    {
        // Unity stops coroutines when the GameObject is deactivated, so this timer is dropped if
        // the emitter stops sooner.
        StartCoroutine(TimedStopCoroutine(time));
    }

    IEnumerator TimedStopCoroutine(float time)
    {
        yield return new WaitForSeconds(time);
        StopPlaying();
    }

    void OnDisable()
    {
        hadTarget = false;
        target = null;
        audioEmitter.Stop();
        // The emitter is back in the pool before the callbacks run.
        Singleton<AudioManager>.instance.EnqueueAudioEmitterToPool(this);
        if (onPlayingStop != null)
        {
            onPlayingStop();
            // Clearing the handlers keeps one playback's subscribers from being called on the next
            // reuse.
            onPlayingStop = null;
        }
    }

    public bool IsPlaying(AudioEvent ae = null)
    {
        return audioEmitter.GetIsPlaying(ae);
    }

    public bool PlayAfterLoseTarget
    {
        get { return playAfterLoseTarget; }
        set { playAfterLoseTarget = value; }
    }

    public AudioEmitter AudioEmitter { get { return audioEmitter; } }

    void OnDrawGizmos()
    {
        if (Singleton<AudioManager>.instance == null || !Singleton<AudioManager>.instance.debugPooledEmitters)
            return;

        Gizmos.color = IsPlaying() ? Color.green : Color.red;
        Gizmos.DrawWireSphere(trans.position, 3);
    }

    public bool IsEnqueued
    {
        get { return isEnqueued; }
        set 
        { 
            isEnqueued = value;
            // Marking the emitter as dequeued reactivates it, ready for Play.
            if (!value)
                if (!gameObject.activeSelf)
                    gameObject.SetActive(true);
        }
    }
}
