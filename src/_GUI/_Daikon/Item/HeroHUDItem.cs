/*
 * Hero version of the floating bar. It adds a mana row on channel 1 of the progress bar, a level
 * and crowd-control effect display, and a name label coloured by side. Setting Hero colours the
 * mana row by energy type and subscribes to the hero controller's boost events. OnDestroy
 * unsubscribes, so Hero must be set before the item is destroyed. Update eases the mana background
 * toward the current value and counts down the most recent qualifying debuff.
 */
using UnityEngine;
using System.Collections;
using Assets._Controllable._EntityPreferences;
using System.Collections.Generic;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Controllable;

namespace _GUI._Daikon.Item {
    public class HeroHUDItem : EntityHUDItem {

        public SpriteText playerName;
        public GUILevelAndBoost levelAndBoost;

        private string level;

        private Team team;
        private IHeroControllable playerHero;

        private EntityBoost currentBoost;
        private float boostStartTime;

        public override float MaxHP {
            get { return base.MaxHP; }
            set {
                base.MaxHP = value;
                // Splits the health bar by max HP as (value - 100) / 50, floored: 600 gives 10,
                // 120 gives 0, and 80 gives -1.
                int level = Mathf.FloorToInt((value - 100) / 50);
                ((GUIHeroProgressBar)progressBar).SetSplitLevel(level);
            }
        }

        public float MP {
            get {
                // Reads channel 1 of the progress bar. The setter keeps the current background
                // value so that Update can animate toward the new one.
                return this.progressBar.GetProgress(1);
            }
            set {
                this.progressBar.SetProgress(1, value, progressBar.GetBcgProgress(1));
            }
        }

        /// <summary>
        /// Sets foreground and background together, skipping the eased catch-up.
        /// </summary>
        public void SetMP(float mp) {
            progressBar.SetProgress(1, mp, mp);
        }

        public string Level {
            get {
                return level == null ? string.Empty : level;
            }
            set {
                // Parsing runs only on change, and a non-numeric string makes int.Parse throw.
                if (level != value) {
                    level = value;
                    levelAndBoost.SetLevel(int.Parse(value));
                }
            }
        }

        public void SetEffectProgress(BoostType type, float progress) {
            levelAndBoost.SetEffectProgress(type, progress);
        }

        public Team Team {
            get {
                return this.team;
            }
            set {
                this.team = value;
            }
        }

        public IHeroControllable Hero {
            get {
                return playerHero;
            }
            set {
                // Must not be null: it is used at once for the energy type and the boost
                // subscription.
                playerHero = value;
                SetEnergyType(playerHero.SkillEnergyType);
                playerHero.Controller.onBoostRecieve += OnBoostRecieve;
            }
        }

        void OnDestroy() {
            playerHero.Controller.onBoostRecieve -= OnBoostRecieve;
        }

        void OnBoostRecieve(EntityBoost boost) {
            // Ignores boosts that the hero applied itself.
            if (boost.Owner.LocalEntity == Hero)
                return;

            // Tracks blind, confusion, disarm and bleeding with a positive value, slows (negative
            // movement speed), stuns and silences. A newer one replaces the tracked one and
            // restarts the display at full.
            if (((boost.type == BoostType.Blind || boost.type == BoostType.Confusion || boost.type == BoostType.Disarm || boost.type == BoostType.Bleeding) && boost.val > 0)
                || ((boost.type == BoostType.MSpeed && boost.val < 0))
                || (boost.type == BoostType.Stunned)
                || (boost.type == BoostType.Silenced)) {
                currentBoost = boost;
                boostStartTime = Time.time;
                SetEffectProgress(boost.type, 1.0f);
            }
        }

        public string PlayerName {
            get {
                return playerName.Text;
            }
            set {
                playerName.Text = value;
            }
        }

        public Color PlayerNameColor {
            set {
                playerName.color = value;
            }
        }

        public void SetEnergyType(EnergyType energy) {
            Color c1 = EnergyColors.GetColor(energy, 1);
            // Foreground uses the energy colour at factor 1, background the same colour at factor
            // 1.5.
            Color c2 = EnergyColors.GetColor(energy, 1.5f);
            this.progressBar.SetColors(1, c1, c2);
        }

        public override bool IsEnemy {
            get {
                return base.IsEnemy;
            }
            set {
                base.IsEnemy = value;
                // Enemies get the east colour and allies the west, matching the colours HUDUnits
                // assigns.
                playerName.color = (value) ? Entity.eastColor : Entity.westColor;
            }
        }

        protected override void Update() {
            base.Update();

            float currentMP = MP;
            float mp = progressBar.GetBcgProgress(1);
            if (currentMP != mp) {
                // The background closes a fraction of the gap each frame. At 60 fps that is about
                // 2.5% (0.0167 × 1.5), so it trails the real mana.
                progressBar.SetProgress(1, currentMP, Mathf.Lerp(mp, currentMP, Time.deltaTime * 1.5f));
            }

            if (currentBoost != null) {
                if (boostStartTime + currentBoost.activeTime > Time.time) {
                    // Remaining fraction of the effect: a 4 s stun checked 1 s in shows 0.75.
                    SetEffectProgress(currentBoost.type, 1.0f - (Time.time - boostStartTime) / currentBoost.activeTime);
                } else {
                    SetEffectProgress(currentBoost.type, 0.0f);
                    currentBoost = null;
                }
            }
        }

        /// <summary>
        /// Moves the item 10 units along -z. The coroutine then moves it back 1 unit per second for
        /// 20 s, ending 10 units beyond where it started.
        /// </summary>
        public void TestZOrder() {
            transform.position = transform.position - new Vector3(0, 0, 10);
            StartCoroutine(TestZOrderCoroutine());
        }

        IEnumerator TestZOrderCoroutine() {
            for (int i = 0; i < 20; i++) {
                yield return new WaitForSeconds(1);
                transform.position = transform.position + new Vector3(0, 0, 1);
            }
        }
    }
}
