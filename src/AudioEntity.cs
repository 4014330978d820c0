/*
 * Plays an entity's attack, death, command, teleport and shot sounds, choosing one event per
 * action by the owning hero's stance. Awake sets each event array's audio category, and Start,
 * SetTargetEntity and UpdateIsLocalEntity decide whether the entity belongs to the local player,
 * which gates most voice lines. Voice lines use a pooled emitter attached to the entity, and the
 * isPlayingVoiceOver flag, cleared by the emitter's stop callback, keeps attack and command lines
 * from overlapping. Shots go through AudioManager.PlaySpecialEvent instead, and both paths skip
 * the sound while the entity's main renderer is not visible.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Manager;

public class AudioEntity : MonoBehaviour, IAudioEntity
{
    #region Data
    protected const int maxSoundSlots = 10;

    // GENERAL
    public AudioEvent[] attackEvents;
    public AudioEvent[] castEvents;
    public AudioEvent[] deathEvents;
    public AudioEvent[] commandEvents;
    public AudioEvent[] teleportEvents;

    public AudioEvent[] simpleShootEvents;

    // DERIVED
    private Entity entity;
    private Hero hero;

    private AudioEmitter audioSpecialEmitter;

    private bool isLocalEntity;

    protected static int soundSlots = 0;
    #endregion

    #region Methods
    public void Awake()
    {
        // Attack, cast, death and command events go to the voiceover category, while teleport and
        // shot events go to the sounds category, so each follows that category's volume setting.
        if (attackEvents != null)
            foreach (AudioEvent ae in attackEvents)
                ae.m_AudioCategory = Singleton<AudioManager>.instance.categoryVoiceovers;

        if (castEvents != null)
            foreach (AudioEvent ae in castEvents)
                ae.m_AudioCategory = Singleton<AudioManager>.instance.categoryVoiceovers;

        if (deathEvents != null)
            foreach (AudioEvent ae in deathEvents)
                ae.m_AudioCategory = Singleton<AudioManager>.instance.categoryVoiceovers;

        if (commandEvents != null)
            foreach (AudioEvent ae in commandEvents)
                ae.m_AudioCategory = Singleton<AudioManager>.instance.categoryVoiceovers;

        if (teleportEvents != null)
            foreach (AudioEvent ae in teleportEvents)
                ae.m_AudioCategory = Singleton<AudioManager>.instance.categorySounds;

        if (simpleShootEvents != null)
            foreach (AudioEvent ae in simpleShootEvents)
                ae.m_AudioCategory = Singleton<AudioManager>.instance.categorySounds;

        entity = GetComponent<Entity>();
    }

    private void Start()
    {
        // If the parent has no Hero, hero stays null and every event pick below falls back to
        // index 0.
        hero = transform.parent.GetComponent<Hero>();
        // This is a reference comparison, so a null hero counts as local when there is no local
        // hero either.
        isLocalEntity = (object)hero == (object)Singleton<PlayerManager>.instance.LocalHero;
    }

    public void SetTargetEntity(Entity e)
    {
        entity = e;
        transform.parent = e.transform;
        transform.localPosition = Vector3.zero;
        StartCoroutine(UpdateIsLocalEntity(e));

        // On death the object is moved under the effect manager's transform, then a
        // ChangeParentAfterTime component is initialized with the entity's transform, 5 seconds
        // and true.
        e.onDeath += (_ => {
            gameObject.transform.parent = Singleton<EffectManager>.instance.trans;
            gameObject.AddComponent<ChangeParentAfterTime>().Init(e.Trans, 5f, true);
        });
    }

    private System.Collections.IEnumerator UpdateIsLocalEntity(Entity e)
    {
        // After a one second wait, heroes are local when their Id matches the local hero's, spawns
        // when their owner's Id does, conquest points always, and any other type never.
        yield return new WaitForSeconds(1f);
        switch (e.EntityType)
        {
            case EType.Hero:
                isLocalEntity = Singleton<PlayerManager>.instance.LocalHero != null && e.Id == Singleton<PlayerManager>.instance.LocalHero.Id;
                break;
            case EType.Spawn:
                isLocalEntity = Singleton<PlayerManager>.instance.LocalHero != null && ((ISpawnControllable)e).SpawnOwner != null && ((ISpawnControllable)e).SpawnOwner.Id == Singleton<PlayerManager>.instance.LocalHero.Id;
                break;
			case EType.ConquestPoint:
				isLocalEntity = true;
				break;
			default:
                isLocalEntity = false;
                break;
        }
    }

    private bool isPlayingVoiceOver;
    public void PlayAttack()
    {
        if (!isLocalEntity || attackEvents.Length == 0)
            return;

        if (isPlayingVoiceOver)
            return;

        // Stance picks the variant modulo the array length, e.g. stance 3 with 2 events gives
        // index 1.
        AudioEvent ae = attackEvents[hero == null ? 0 : hero.Stance % attackEvents.Length];
        PlayVoiceOver(ae);
    }

    public void PlayCast()
    {
    }

    public void PlayDeath()
    {
        // Unlike attack and command, death plays for non-local entities and ignores
        // isPlayingVoiceOver.
        if (deathEvents.Length == 0)
            return;

        AudioEvent ae = deathEvents[hero == null ? 0 : hero.Stance % deathEvents.Length];
        PlayVoiceOver(ae);
    }

    public void PlayCommand()
    {
        if (!isLocalEntity || isPlayingVoiceOver || commandEvents.Length == 0)
            return;

        AudioEvent ae = commandEvents[hero == null ? 0 : hero.Stance % commandEvents.Length];
        PlayVoiceOver(ae);
    }

    public void PlayTeleport()
    {
        if (!isLocalEntity || teleportEvents.Length == 0)
            return;

        AudioEvent ae = teleportEvents[hero == null ? 0 : hero.Stance % teleportEvents.Length];
        PlayVoiceOver(ae);
    }
    int usedSimpleShoot = 0;
    public void PlaySimpleShoot()
    {
        // Shots use the SFX pool through AudioManager, so they never set isPlayingVoiceOver.
        if (simpleShootEvents.Length == 0 || !entity.MainRenderer.isVisible)
            return;
        AudioEvent ae = simpleShootEvents[hero == null ? 0 : hero.Stance % simpleShootEvents.Length];
        PlaySpecialEvent(ae);
    }


    public void PlayVoiceOver(AudioEvent ae)
    {
        if (entity.MainRenderer.isVisible)
        {
            // The pool returns null when few emitters are free and this emission's priority is
            // low, and the line is then dropped with the flag unchanged.
            AudioEmitterManaged audioEmitter = AudioEmitterManaged.TryGetFromPool(AudioEmissionCategory.VoiceOver, isLocalEntity, entity.Position);
            if (audioEmitter != null)
            {
                audioEmitter.SetTarget(entity.Trans, false);
                audioEmitter.Play(ae);
                // Clearing the flag on stop is what lets the next attack or command line play.
                audioEmitter.onPlayingStop += () => {
                    isPlayingVoiceOver = false;
                };

                isPlayingVoiceOver = true;
            }
        }
    }

    public void PlaySpecialEvent(AudioEvent audioEvent)
    {
        Singleton<AudioManager>.instance.PlaySpecialEvent(entity, audioEvent, entity.Trans);
    }

    public void CopyDataTo(AudioEntity entity)
    {
        // Array references are assigned, so both components share the same AudioEvent objects.
        entity.attackEvents = this.attackEvents;
        entity.castEvents = this.castEvents;
        entity.deathEvents = this.deathEvents;
        entity.commandEvents = this.commandEvents;
        entity.teleportEvents = this.teleportEvents;
        entity.simpleShootEvents = this.simpleShootEvents;
    }
    #endregion
}
