/*
 * Counts hero kills, assists, deaths and minion kills. Each Add method increments one counter and
 * sets modified, which HeroSender reads in UpdateModified and clears after sending.
 */
using Assets._Controllable.BasicEntity;

public class Score
{
    public bool modified;
    public Score()
    {
    }
    internal int minionKills;
    internal int heroKills;
    internal int heroKillAssists;
    internal int deaths;

    /// <summary>
    /// Reset zeroes the counters but leaves modified as it is, so a reset by itself does not
    /// trigger a send.
    /// </summary>
    public void Reset()
    {
        minionKills = 0;
        heroKills = 0;
        heroKillAssists = 0;
        deaths = 0;
    }

    public void AddDeath(IAttackerControllable killer)
    {
        deaths++;
        modified = true;
    }

    public void AddKilledHero(IHeroControllable hero)
    {
        heroKills++;
        modified = true;
    }

    public void AddAssistedHero(IHeroControllable hero)
    {
        heroKillAssists++;
        modified = true;
    }

    public void AddKilledMinion()
    {
        minionKills++;
        modified = true;
    }

    /// <summary>
    /// Kills counts hero kills only. Minion kills are reported separately through MinionKills.
    /// </summary>
    public int Kills
    {
        get { return heroKills; }
    }

    public int Assists
    {
        get { return heroKillAssists; }
    }

    public int Deaths
    {
        get { return deaths; }
    }
    
    public int MinionKills
    {
        get { return minionKills; }
    }
}
