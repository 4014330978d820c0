/*
 * Holds one hero's respawn interval and copies each new value into the hero's RespawnInterval.
 */
using Assets._Controllable.BasicEntity;
using Assets.game;
using UnityEngine;

public class HeroRespawnTime
{
    public HeroRespawnTime(IHeroControllable hero)
    {
        Hero = hero;
        Interval = RespawnSettings.currentInstance.startRespawnInterval;
    }

    public float Interval { get; private set; }
    private IHeroControllable Hero { get; set; }

    public void IncreaseTime()
    {
        RespawnSettings current = RespawnSettings.currentInstance;

        // Grows with deaths and elapsed game time, capped by respawnTimeLimit. For example, start
        // 10 with 2 per death over 3 deaths and 0.1 per second over 100 seconds gives 26, unless
        // the limit is lower.
        Interval = Mathf.Min(
            current.startRespawnInterval + current.respIncPerDeath * Hero.Score.Deaths + current.respIncPerSecond * Singleton<GameManager>.instance.GameCurrentTime,
            RespawnSettings.currentInstance.respawnTimeLimit
            );

        Hero.RespawnInterval = Interval;
    }

    public void SetInterval(float interval)
    {
        Interval = interval;
        Hero.RespawnInterval = Interval;
    }
}
