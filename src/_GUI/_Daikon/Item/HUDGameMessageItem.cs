/*
 * Displays one game event message in the HUD, either as plain text or as rich text that names a
 * hero, player or team in a team colour and then adds a localized event phrase. The Setup
 * overloads record the owning HUDGameMessage queue and clear fadedOut so a pooled item can be
 * reused. Show activates the item and starts a timer. FadeOut removes the item from the queue and
 * raises OnFadeOut. After the transition delay it returns the item to the pool, deactivates it and
 * has the queue lay out again.
 */
using System;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Network.Photon;
using UnityEngine;
using _GUI._Daikon.HUD;

namespace _GUI._Daikon.Item
{
    public class HUDGameMessageItem : MonoBehaviour
    {
        public dfLabel messageLabel;

        private Team targetTeam;
        private IEntityControllable targetHero;

        private GameMessageType type;
        public Color colorWest;
        public Color colorEast;
        private float displayTime = 5f;
        private float transitionTime = 0.5F; 	
        /// <summary>
        /// Makes FadeOut act once per display even if it is called again before the timer fires.
        /// </summary>
        private bool fadedOut = false;

        private HUDGameMessage messageQueue;

        /// <summary>
        /// Shared by the rich-text overloads, which set Length to 0 first so text from an earlier
        /// use does not carry over.
        /// </summary>
        private System.Text.StringBuilder sb = new System.Text.StringBuilder();

        public event Action OnFadeOut; 

        /// <summary>
        /// Plain-text variant: the message goes to the label as given and sb is not used.
        /// </summary>
        public void Setup(string message, GameMessageType type, HUDGameMessage queue)
        {
            this.fadedOut = false;
            messageQueue = queue;
            
            this.messageLabel.Text = message;
            this.type = type;
        }

        public void Setup(IEntityControllable targetHero, GameMessageType type, HUDGameMessage queue)
        {
            this.fadedOut = false;                        
            sb.Length = 0;
            messageQueue = queue;

            // Only hero entities get a text; for other types the label is left empty.
            messageLabel.Text = string.Empty;
            if(targetHero.EntityType == EType.Hero)
            {  
                SetupHeroLabel(targetHero);
                SetupMessageLabel(type);
                                     
                messageLabel.Text = sb.ToString();
            }
        }
            

        public void Setup(Player targetHero, GameMessageType type, HUDGameMessage queue)
        {
            this.fadedOut = false;             
            sb.Length = 0;
            messageQueue = queue;
            
            SetupHeroLabel(targetHero);
            SetupMessageLabel(type);
            
            messageLabel.Text = sb.ToString();
        }

        public void Setup(Team targetTeam, GameMessageType type, HUDGameMessage queue)
        {
            this.fadedOut = false;
            sb.Length = 0;
            messageQueue = queue;

            SetupTeamLabel(targetTeam);
            SetupMessageLabel(type);

            messageLabel.Text = sb.ToString();
        }
        
        #region SetupMessage

        protected void SetupHeroLabel(IEntityControllable targetHero)
        {
            sb.Append("[color #");
            // Converting to Color32 turns each 0–1 channel into a byte, so X2 gives two hex
            // digits; for example, pure red gives [color #FF0000]name[/color], and alpha is left
            // out.
            Color32 teamColor = targetHero.EntityTeam == Team.West ? colorWest : colorEast;
            sb.Append(teamColor.r.ToString("X2"));
            sb.Append(teamColor.g.ToString("X2"));
            sb.Append(teamColor.b.ToString("X2"));
            sb.Append("]");
            sb.Append(targetHero.EntityName);
            sb.Append("[/color]");
        }

        protected void SetupHeroLabel(Player targetHero)
        {
            sb.Append("[color #");
            Color32 teamColor = targetHero.Team == Team.West ? colorWest : colorEast;
            sb.Append(teamColor.r.ToString("X2"));
            sb.Append(teamColor.g.ToString("X2"));
            sb.Append(teamColor.b.ToString("X2"));
            sb.Append("]");
            sb.Append(targetHero.Name);
            sb.Append("[/color]");
        }

        protected void SetupTeamLabel(Team targetTeam)
        {
            sb.Append("[color #");

            Color32 teamColor;

            // With a local hero, colorWest marks the local hero's team and colorEast the other
            // team, whichever side that is; without one, the colours follow the fixed West and
            // East sides.
            if(PlayerManager.instance.LocalHero != null)
            {
                teamColor = targetTeam == PlayerManager.instance.LocalHeroTeam ? (Color32)colorWest : (Color32)colorEast;
            }
            else
            {
                teamColor = targetTeam == Team.West ? (Color32)colorWest : (Color32)colorEast;                
            }


            sb.Append(teamColor.r.ToString("X2"));
            sb.Append(teamColor.g.ToString("X2"));
            sb.Append(teamColor.b.ToString("X2"));
            sb.Append("]");            
            // The key is "Team" plus the enum name, so Team.West looks up "TeamWest".
            sb.Append(LanguageManager.GetLocalizedString("Team" + targetTeam.ToString()));
            sb.Append("[/color]");  
        }

        protected void SetupMessageLabel(GameMessageType type)
        {
            // The space separates the name from the phrase. CONQUEST_UNLOCKED and any unlisted
            // type add nothing, which leaves only the name and a trailing space.
            sb.Append(" ");
            switch (type)
            {
                case GameMessageType.INTEL_STOLEN:
                    sb.Append(LanguageManager.GetLocalizedString(LocalizationKey.HUD_INTEL_STOLEN));
                    break;
                case GameMessageType.INTEL_CAPTURED:
                    sb.Append(LanguageManager.GetLocalizedString(LocalizationKey.HUD_INTEL_CAPTURED));
                    break;
                case GameMessageType.CONQUEST_CAPTURED:
                    sb.Append(LanguageManager.GetLocalizedString(LocalizationKey.HUD_CONQUEST_CAPTURED));
                    break;
                case GameMessageType.BOUNTY_HUNTING_END:
                    sb.Append(LanguageManager.GetLocalizedString(LocalizationKey.HUD_BOUNTY_HUNTING_END));
                    break;
                case GameMessageType.CONQUEST_UNLOCKED:
                    break;
                case GameMessageType.PLAYER_LEFT:
                    sb.Append(LanguageManager.GetLocalizedString(LocalizationKey.HUD_PLAYER_LEFT));
                    break;
                case GameMessageType.PLAYER_RECONNECT:
                    sb.Append(LanguageManager.GetLocalizedString(LocalizationKey.HUD_PLAYER_RECONNECT));
                    break;

            }
        }

        #endregion

        public void Show()
        {
            this.gameObject.SetActive(true);
            messageLabel.Opacity = 1.0f;
            GetComponent<dfPanel>().ZOrder = 0;
            // The message stays for displayTime plus transitionTime, 5.5 s by default, before
            // FadeOut runs.
            StartCoroutine(DisplayQueue(this.displayTime));
        }

        public void FadeOut()
        {
            if (!this.fadedOut)
            {
                
                // Removal from the queue happens at once, while the object stays active for
                // transitionTime (0.5 s) until DisableDelayed hides it.
                messageQueue.Remove(this);                

                fadedOut = true;                
                StartCoroutine(DisableDelayed(this.transitionTime));
                OnFadeOut();               
            }
        }

        protected System.Collections.IEnumerator DisplayQueue(float waitTime)
        {
            yield return new WaitForSeconds(waitTime + this.transitionTime);
            
            FadeOut();

            yield return null;
        }

        protected System.Collections.IEnumerator DisableDelayed(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            
            // Returns the item to the pool before deactivating it, then asks the queue to lay out
            // its remaining items again.
            messageQueue.RemoveFromPool(this);
            this.gameObject.SetActive(false);
            
            messageQueue.PerformLayout();

            yield return null;
        }               
    }
}
