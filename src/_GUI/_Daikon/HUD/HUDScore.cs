/*
 * Shows the end-of-match banner. It is hidden at start, and Show picks the victory or defeat
 * sprite by comparing GameManager's winner with the local hero's team.
 */
namespace _GUI._Daikon.HUD
{
	public class HUDScore : HUDElement
	{
		public dfSprite victory;
		public dfSprite defeat;

		protected override void Start ()
        {
            Hide();
        }

        public override void Show()
        {
            base.Show();
            // A match the local team did not win plays the defeat announcer, and a winner of None
            // shows neither sprite.
            if (Singleton<Assets.game.GameManager>.instance.Winner == Singleton<Assets._Manager.PlayerManager>.instance.LocalHeroTeam)
            {
                victory.IsVisible = true;
                defeat.IsVisible = false;

                defeat.gameObject.SetActive(false);

                AudioManager.instance.PlayAnnouncer(AnnouncerAudioEventCode.VICTORY);
            }
            else if (Singleton<Assets.game.GameManager>.instance.Winner != Assets._Client.Team.None)
            {
                victory.IsVisible = false;
                defeat.IsVisible = true;

                victory.gameObject.SetActive(false);

                AudioManager.instance.PlayAnnouncer(AnnouncerAudioEventCode.DEFEAT);
            }
            else
            {
                victory.IsVisible = false;
                defeat.IsVisible = false;

                victory.gameObject.SetActive(false);
            }
        }
	}
}
