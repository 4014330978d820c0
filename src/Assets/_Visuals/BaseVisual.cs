/*
 * Shows the east or west base particle effect depending on whether this base belongs to the local
 * hero's team. Initialize must be called first so that OnGameStart, which runs once when the game
 * starts, has a base to compare against.
 */
using Assets._Controllable.Base;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;
using Assets._Effects;

namespace Assets._Visuals
{
    public class BaseVisual : EntityVisual
    {
        private Base _baseEntity;
        private bool initedBase;
        public GameObject EastBaseParticles;
        public GameObject WestBaseparticles;

        public void Initialize(Base baseEntity)
        {
            _baseEntity = baseEntity;
            // The initedBase flag keeps repeated Initialize calls on the same instance from
            // subscribing the handler more than once.
            if (!initedBase)
                game.GameManager.instance.onGameStartEvent += OnGameStart;
            initedBase = true;
        }

        void OnGameStart()
        {
            // Exactly one of the two effects ends up active: west on the local team's own base,
            // east on the other team's base.
            EastBaseParticles.SetActive(PlayerManager.instance.LocalHeroTeam != _baseEntity.EntityTeam);

            WestBaseparticles.SetActive(PlayerManager.instance.LocalHeroTeam == _baseEntity.EntityTeam);

            // The handler unsubscribes itself after its first run, so later game-start events do
            // not change the particles again.
            game.GameManager.instance.onGameStartEvent -= OnGameStart;
        }


    }
}
