/*
 * Shows a short stack of game messages in the HUD. Each AddMessage overload creates an item from
 * messagePrefab through the GUIList and tracks it in messagesList. It then sets the item up with
 * this manager, shows it, and fades out the oldest tracked item once more than maxMessages are
 * tracked, before re-running the flow layout. Tracked items leave messagesList only through
 * Remove, and leave the GUIList only through RemoveFromPool. Start must have run before any
 * message is added, since it creates both lists and fetches the layout.
 */
using UnityEngine;
using System.Collections.Generic;
using _GUI._Daikon.Item;
using Assets._Common;
using Assets._Client;
using Assets._Network.Photon;
using Assets._Controllable.BasicEntity;
/// <summary>
/// this class is log gui game message manager
/// </summary>
namespace _GUI._Daikon.HUD
{
    public class HUDGameMessage : HUDElement
    {

        /// <summary>
        /// Holds the created item objects under this transform; RemoveFromPool takes items out of
        /// it.
        /// </summary>
        GUIList<HUDGameMessageItem> list;
        /// <summary>
        /// Items currently counted against maxMessages, oldest first.
        /// </summary>
        List<HUDGameMessageItem> messagesList;

        public int maxMessages = 3; //max show messages 

        dfPanelFlowLayout layout;

        public GameObject messagePrefab;

        protected override void Start()
        {
            layout = GetComponent<dfPanelFlowLayout>();
            list = new GUIList<HUDGameMessageItem>(this.transform);
            messagesList = new List<HUDGameMessageItem>();
        }

        public void AddMessage(string message, GameMessageType type)
        {
            HUDGameMessageItem item = list.CreateItem(messagePrefab);
            messagesList.Add(item);

            item.Setup(message, type, this);


            item.Show();
            // Example: with maxMessages 3, the fourth message makes the count 4, so
            // messagesList[0] starts fading. It stays counted until Remove is called for it.
            if (messagesList.Count > maxMessages)
            {
                messagesList[0].FadeOut();
            }
            PerformLayout();
        }

        public void AddMessage(Team targetTeam, GameMessageType type)
        {
            HUDGameMessageItem item = list.CreateItem(messagePrefab);
            messagesList.Add(item);

            item.Setup(targetTeam, type, this);


            item.Show();
            if (messagesList.Count > maxMessages)
            {
                messagesList[0].FadeOut();
            }
            PerformLayout();
        }

        public void AddMessage(global::Assets._Network.Photon.Player Hero, GameMessageType type)
        {
            HUDGameMessageItem item = list.CreateItem(messagePrefab);
            messagesList.Add(item);

            item.Setup(Hero, type, this);


            item.Show();
            if (messagesList.Count > maxMessages)
            {
                messagesList[0].FadeOut();
            }
            PerformLayout();
        }

        public void AddMessage(IEntityControllable targetHero, GameMessageType type)
        {
            // Only heroes produce a message; any other entity type is ignored and nothing is
            // created.
            if (targetHero.EntityType == EType.Hero)
            {
                HUDGameMessageItem item = list.CreateItem(messagePrefab);
                messagesList.Add(item);

                item.Setup(targetHero, type, this);


                item.Show();
                if (messagesList.Count > maxMessages)
                {
                    messagesList[0].FadeOut();
                }
                PerformLayout();
            }
        }
        public void Remove(HUDGameMessageItem item)
        {
            messagesList.Remove(item);
        }

        public void RemoveFromPool(HUDGameMessageItem item)
        {
            list.RemoveItem(item);
        }

        public void PerformLayout()
        {
            layout.PerformLayout();
        }
    }
}
