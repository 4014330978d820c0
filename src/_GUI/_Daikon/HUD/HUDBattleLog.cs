/*
 * HUD panel for the battle log. BattleLogger passes formatted lines to AddMessage, which skips a
 * line equal to the previous one and hands it to a recycling scroll list capped at
 * maxDisplayedMessages. OnItemAdded passes a message to the HUDBattleLogItem on a given list
 * control. The console is shown or hidden by switching visibility and input and moving the window,
 * and DisplayLog and HideLog also show or hide the toggle button.
 */
using UnityEngine;


namespace _GUI._Daikon.HUD
{
    public class HUDBattleLog : HUDElement
	{
		public dfPanel ConsoleWindow;
		public dfButton ToggleButton;
        [SerializeField]
        private dfScrollPanel scrollpanel;
        [SerializeField]
        private dfRecycleScroll recycleScrollPanel;

        private dfSprite ScrollPanelChild;

		/// <summary>
		/// Only the previous message is remembered, so a repeat is dropped only when it comes
		/// directly after; lines from BattleLogger start with a millisecond timestamp, so a match
		/// also needs the same displayed time.
		/// </summary>
		private string lastMessage;
        public int maxDisplayedMessages = 20;

        #region MonoBehaviour

        protected override void Start(){
            base.Start();
        }
        #endregion
        
        #region MessageQueue
        
        public void AddMessage(string message)
        {
            if(message == lastMessage)
                return;

            lastMessage = message;

            recycleScrollPanel.Add(message, maxDisplayedMessages);

            if (ScrollPanelChild == null)
            {
                // Looked up after the first add and cached from then on.
                ScrollPanelChild = recycleScrollPanel.GetComponentInChildren<dfSprite>();
            }            
        }

        public void Clear()
        {
            recycleScrollPanel.Clear();
        }
        
        #endregion
        
        private void OnItemAdded(dfControl control, int index, object message)
        {
            var item = control.GetComponent<_GUI._Daikon.Item.HUDBattleLogItem>();
            // The message must be a string; any other object reaches Setup as null.
            item.Setup(message as string, this);
        }

        public void ToggleConsole()
        {
            if (ConsoleWindow)
            {
                if (ConsoleWindow.IsVisible)
                {
                    HideCombatLogConsole();
                }
                else
                {
                    ShowCombatLogConsole();
                }
            }
            else
            {
                Debug.LogError("Could not toggle combat console. No scrollpanel");
            }
        }

        public void ShowCombatLogConsole()
        {
            if (ConsoleWindow)
            {
                ConsoleWindow.IsVisible = true;
                scrollpanel.IsInteractive = true;
                // Shown at y 42 and hidden by moving to y 4000, keeping x and z, alongside the
                // visibility flag.
                ConsoleWindow.RelativePosition = new Vector3(ConsoleWindow.RelativePosition.x, 42, ConsoleWindow.RelativePosition.z);
            }
        }
		
        public void HideCombatLogConsole()
        {
            if (ConsoleWindow)
            {
                ConsoleWindow.IsVisible = false;
                scrollpanel.IsInteractive = false;
				ConsoleWindow.RelativePosition = new Vector3(ConsoleWindow.RelativePosition.x, 4000, ConsoleWindow.RelativePosition.z);
            }
        }
		
		public void DisplayLog()
		{
			ToggleButton.Show();
			ShowCombatLogConsole();
		}
		
		public void HideLog()
		{
			ToggleButton.Hide();
			HideCombatLogConsole();
		}
    }
}
