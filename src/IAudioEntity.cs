/// <summary>
/// Audio playback contract with one method per event kind, plus CopyDataTo, which takes an
/// AudioEntity.
/// </summary>
public interface IAudioEntity
{
    void PlayCommand();
    void PlayAttack();
    void PlayCast();
    void PlayDeath();
    void PlayTeleport();
    void PlaySimpleShoot();
    void PlaySpecialEvent(AudioEvent audioEvent);
    void CopyDataTo(AudioEntity entity);
}
