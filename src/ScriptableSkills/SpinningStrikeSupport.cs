/*
 * Keeps the latest spinning bullet for each hero id in a shared hashtable on SkillManager,
 * creating the table on first start. StopSpinning makes the stored bullet explode.
 */
namespace ScriptableSkills
{
    using System.Collections;

    public class SpinningStrikeSupport
    {
        #region Methods

        public static void StartSpinning(int heroId, BulletEffect bullet)
        {
            if (SkillManager.ZoltanSpinningBullets == null)
            {
                SkillManager.ZoltanSpinningBullets = new Hashtable();
            }

            SkillManager.ZoltanSpinningBullets[heroId] = bullet;
        }

        public static void StopSpinning(int heroId)
        {
            if(SkillManager.ZoltanSpinningBullets != null)
            {
                if(SkillManager.ZoltanSpinningBullets.ContainsKey(heroId))
                {
                    BulletEffect bullet = (BulletEffect)SkillManager.ZoltanSpinningBullets[heroId];
                    // The entry stays in the table until StartSpinning replaces it.
                    bullet.ForceExplode();
                }
            }
        }
        #endregion Methods
    }
}
