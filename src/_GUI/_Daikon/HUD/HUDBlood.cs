/*
 * Raises Flash whenever the local hero takes a hit with positive damage. It starts fully
 * transparent, waits for PlayerManager to report the local hero, and then subscribes to that hero
 * controller's hit event. Zero or negative damage, or a hit with no Flash listener, does nothing.
 */
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDBlood : HUDElement
    {
        public event System.Action Flash;

        protected override void Start()
        {
            Singleton<PlayerManager>.instance.onLocalHeroSet += OnPlayersInitialized;
            Control.Opacity = 0;
        }

        protected void OnDestroy()
        {
            if (Singleton<PlayerManager>.instance)
            {
                Singleton<PlayerManager>.instance.onLocalHeroSet -= OnPlayersInitialized;
            }
        }

        private void OnPlayersInitialized()
        {
            Singleton<PlayerManager>.instance.LocalHero.Controller.onHandleHit += OnHit;
        }

        private void OnHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            if(dmg > 0 && Flash != null)
            {
                Flash();
            }
        }
    }
}
