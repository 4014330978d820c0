/*
 * Holds a hitter, an integer time and a damage amount, all left at defaults by the constructor.
 */
using Assets._Controllable.BasicEntity;

namespace Assets._Controllable.BasicEntity
{
    public class HitInfo
    {
        public IEntityControllable hitter;
        public int time;
        public float dmg;

        public HitInfo()
        {
        }
    }
}
