/*
 * One row per invited friend in matchmaking. Setup hides both status markers and shows the
 * friend's name. AcceptedInvite or RejectInvite then reveals the matching marker.
 */
using Assets._Network;
using UnityEngine;

public class UIWaitForFriendActivity : _GUI._Daikon.Core.UIElement
{
	public dfControl ActiveControl;
	public dfControl RejectControl;
	public dfLabel PlayerName;

	private string _username = string.Empty;


	public string Username
	{
		get { return _username; }
	}

	public void AcceptedInvite()
	{
		ActiveControl.Show();
	}

	public void RejectInvite()
	{
		// RejectControl is optional and null-checked; ActiveControl is not.
		if (RejectControl != null)
			RejectControl.Show();
	}

	public void Setup(MatchmakingFriend user)
	{
		ActiveControl.Hide();
		if (RejectControl != null)
			RejectControl.Hide();

		_username = user.Name;
		PlayerName.Text = _username;
	}
}
