/*
 * List item for one battle log line; Setup clears the fade flag, remembers the owning HUDBattleLog
 * and puts the message, color tags included, into the label.
 */
using System;
using System.Text;
using Assets._Controllable.BasicEntity;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets.game;
using UnityEngine;
using Assets._Client;

namespace _GUI._Daikon.Item
{
    public class HUDBattleLogItem : MonoBehaviour
    {
		public dfLabel messageLabel;
        
        Team targetTeam;
		IEntityControllable targetHero;
		
		HUD.HUDBattleLog messageQueue;
		
        float displayTime = 5f;
        float transitionTime = .5f;
        bool fadedOut;

        public event Action OnFadeOut;

        StringBuilder sb = new StringBuilder();

        public void Setup(string message, HUD.HUDBattleLog queue)
        {
            fadedOut = false;
            messageQueue = queue;
            messageLabel.Text = message;
        }
    }
}
