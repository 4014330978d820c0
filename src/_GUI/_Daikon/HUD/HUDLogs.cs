/*
 * Adds a kill-log row to a scroll panel each time a hero dies. Awake hooks the EntityManager death
 * callback, and each call while enabled starts a coroutine that waits 0.05 seconds. The row prefab
 * is neutral for attackers on neither West nor East, blue for the local hero's team and red
 * otherwise. The new row gets the attacker and target icons, and assisters are not shown.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

namespace _GUI._Daikon.HUD {
    public class HUDLogs : HUDElement {
        public GameObject blueKillLogPrefab;
        public GameObject redKillLogPrefab;
        public GameObject neutralKillLogPrefab;
        
        private dfScrollPanel scrollpanel;
        
        protected override void Awake() {
            base.Awake();
            Singleton<EntityManager>.instance.NotifyAboutDeathCallback += OnScore;

            scrollpanel = GetComponent<dfScrollPanel>();
        }

        private void OnScore( IEntityControllable target, IAttackerControllable attacker, IEnumerable<HitInfo> assisters ) {
            // Deaths reported while this component is disabled are dropped, not queued.
            if (enabled) {
                StartCoroutine(OnScoreCoroutine(target, attacker));
            }
        }

        private IEnumerator OnScoreCoroutine( IEntityControllable target, IAttackerControllable attacker ) {
            yield return new WaitForSeconds(0.05f);

            if (target.EntityType != EType.Hero) {
                yield break;
            }

            dfPanel logItem;

            // Attackers outside both teams, such as neutral units, use the neutral prefab.
            if ((attacker.EntityTeam != Team.West && attacker.EntityTeam != Team.East)) {
                logItem = (dfPanel)scrollpanel.AddPrefab(neutralKillLogPrefab);
            } else if (Singleton<PlayerManager>.instance.LocalHeroTeam == attacker.EntityTeam) {
                logItem = (dfPanel)scrollpanel.AddPrefab(blueKillLogPrefab);
            } else {
                logItem = (dfPanel)scrollpanel.AddPrefab(redKillLogPrefab);
            }

            var logHudItem = logItem.GetComponent<HUD.Item.LogHUDItem>();

            logHudItem.Init(attacker.Icon, target.Icon);    
        }
    }
}
