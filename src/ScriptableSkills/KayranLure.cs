/*
 * Lets a hero call a Kayran at a nearby spawn point. A localized message refuses the cast in three
 * cases: a living Kayran already exists among the jungle monsters, no Kayran spawn ticker lies
 * within 7 units, or 300 seconds have not yet passed since that ticker's lastSpawnTime. Only when
 * every check passes does it tick the ticker and report success.
 */
using UnityEngine;
using System.Collections;
using Assets._Manager;
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Client;
using System;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class KayranLure : ScriptableSkill
    {
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
        }

        public override bool Activate()
        {
            // Any living jungle monster whose name contains Kayran blocks a new summon.
            ICollection<Entity> kayrans = EntityManager.instance.GetEntitiesOfType(Team.Jungle, EType.Monster);
            foreach (Entity kayran in kayrans)
            {
                if (kayran.State != EntityState.Dead && kayran.name.Contains("Kayran"))
                {
                    ShowSkillMessage(LanguageManager.GetLocalizedString(LocalizationKey.KAYRAN_IS_LURED));
                    return false;                
                }
            }

            ReleaseMonsterTicker[] tickers = MonoBehaviour.FindObjectsOfType<ReleaseMonsterTicker>();
            ReleaseMonsterTicker closest = null;
            foreach (ReleaseMonsterTicker ticker in tickers)
            {
                // The loop takes the first matching ticker within 7 units, which is not
                // necessarily the closest one.
                if (ticker.name.Contains("Kayran") && (ticker.transform.position - hero.Position).magnitude < 7)
                {
                    closest = ticker;
                    break;
                }
            }

            if (closest == null)
            {
                ShowSkillMessage(LanguageManager.GetLocalizedString(LocalizationKey.NO_KAYRAN_POINT));
                return false;
            }

            // Example: a last spawn at 1000 and a server time of 1120 give 1000 + 300 - 1120 =
            // 180, shown in the message as the integer 180.
            float remaining = (closest.lastSpawnTime + 300) - NetworkManager.instance.ServerTimeInSeconds;
            if (remaining > 0)
            {
                ShowSkillMessage(string.Format(LanguageManager.GetLocalizedString(LocalizationKey.CANNOT_SUMMON_KAYRAN_NOW), (int)remaining));
                return false;            
            }

            closest.Tick();
            return true;
        }
    }
}
