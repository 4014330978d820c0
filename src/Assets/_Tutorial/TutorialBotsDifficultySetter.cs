/*
 * In tutorial mode, bot difficulty is retuned once players are unlocked: heroes on the local
 * hero's team are set to Hard and enemy heroes to Easy. Initialize subscribes to the game
 * manager's unlock event, and nothing happens until it is called. OnDestroy removes that
 * subscription. Outside tutorial mode the handler does nothing.
 */
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Manager;
using Assets.game;
using UnityEngine;

namespace Assets._Tutorial
{
    using System.Collections.Generic;
    using System.Linq;

    internal class TutorialBotsDifficultySetter : MonoBehaviour
    {
        /// <summary>
        /// Returns this so the call can be chained.
        /// </summary>
        public TutorialBotsDifficultySetter Initialize()
        {
            GameManager.instance.onPlayersUnlockedEvent += instance_onPlayersUnlockedEvent;
            return this;
        }

        private void instance_onPlayersUnlockedEvent()
        {
            if (TutorialManager.IsTutorialModeOn)
            {
                SetPlayerTeamBotsToHard();
                SetEnemyBotsToEasy();
            }
        }

        private void SetEnemyBotsToEasy()
        {
            SetBotsTeamDifficulty(PlayerManager.instance.LocalHero.TeamOfEnemy, BotDifficulty.DiffLvl.Easy);
        }

        private void SetPlayerTeamBotsToHard()
        {
            SetBotsTeamDifficulty(PlayerManager.instance.LocalHeroTeam, BotDifficulty.DiffLvl.Hard);
        }

        private void SetBotsTeamDifficulty(Team team, BotDifficulty.DiffLvl difficulty)
        {
            ICollection<Entity> bots = EntityManager.instance.GetEntitiesOfType(team, EType.Hero);
            // Only heroes whose controller is a HeroMasterController are changed; entities with
            // any other controller type are skipped by OfType.
            foreach (HeroMasterController bot in bots.Select(bot => bot.Controller).OfType<HeroMasterController>())
            {
                bot.heroAI.Difficulty.DifficultyLevel = difficulty;
                Debug.Log("Bot " + bot.Hero + "set to " + difficulty + ".", this);
            }
        }

        protected void OnDestroy()
        {
            // The null check lets teardown pass when the game manager is already gone.
            if (GameManager.instance != null)
            {
                GameManager.instance.onPlayersUnlockedEvent -= instance_onPlayersUnlockedEvent;
            }
        }
    }
}
