/*
 * Coordinates a party invite among friends over a chat message client. The inviter sends an
 * Invitation to each friend, and each answer goes back to the inviter, who relays it to the other
 * invitees. Once every party member has accepted, the inviter requests a room from the quickgame
 * client and sends the returned game id and server to each invitee, who joins it. Messages are
 * JSON prefixed with a marker and the payload class name, and ParseMsg dispatches on that name. A
 * shared currentId marks an active invite, and a 500 ms timer cancels the lobby when any of three
 * stopwatches runs past its limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuickgameData;
using Matrix;
using MatchmakingClient;
using Galmetec.ServerEngine.Client.Threading;
using Pathfinding.Serialization.JsonFx;
using System.Threading;
using _GUI._Daikon.Menu.Play;
using Debug = UnityEngine.Debug;
using Assets._Manager;

namespace Assets._Network
{
	public class MatchmakingWithFriends : IDisposable
	{
		const float inviteTimeoutInMs = 30000; //30 sec
		const float waitingForTokenLimitInMs = 15000;	//15 sec
		const string systemToken = "<matchmaking>";
		/// <summary>
		/// Set only in the messaging constructor and used by ParseMsg to skip the marker at the
		/// start of a message.
		/// </summary>
		readonly int systemTokenLength;

		public static MatchmakingWithFriends Instance { get; private set; }

		#region INIT

		/// <summary>
		/// use only for testing
		/// </summary>
		public MatchmakingWithFriends()
		{
			// Creates only the invite list; no message client, user ID or timer is set up here.
			CurrentInvites = new List<MatchmakingFriend>();
		}

		private MatchmakingWithFriends(IMessageClient messageClient)
		{
			this.messageClient = messageClient;
			// Every incoming chat message is routed through ParseMsg from here on.
			messageClient.OnMessageReceived += messageClient_OnMessageReceived;
			systemTokenLength = systemToken.Length;
			// myID is compared with the From and ID fields of answers and party entries. The timer
			// created next calls TimoutCheck every 500 ms on a thread-pool thread.
			myID = messageClient.UserID;
			//create timer
			timeoutTimer = new Timer(TimoutCheck, null, new TimeSpan(0, 0, 0, 0, 500), new TimeSpan(0, 0, 0, 0, 500));
		}

		public static MatchmakingWithFriends Create(IMessageClient messageClient)
		{
			// While an undisposed instance exists, the new client is ignored and the existing
			// instance is returned.
			if (Instance == null)
				Instance = new MatchmakingWithFriends(messageClient);
			else
				Debug.LogError("trying create new instance without disposing old");
			return Instance;
		}

		#endregion INIT

		public event Action<string, RoomTag> onInvitationReceived;
		public event Action<string> onInvitationAccept;
		public event Action<string> onLobbyCancel; //username of cancel initiator

		public List<MatchmakingFriend> CurrentInvites;

		private IMessageClient messageClient;
		private string myID;
		/// <summary>
		/// The inviter waits on lastInviteTime, an invitee on lastInviteAcceptTime, and everyone on
		/// lastWaitingForToken after all accept. They are volatile because the timer thread reads
		/// them.
		/// </summary>
		private volatile Stopwatch lastInviteTime;
		private volatile Stopwatch lastInviteAcceptTime;
		private volatile Stopwatch lastWaitingForToken;
		/// <summary>
		/// Non-null while an invite is in progress; it blocks new invites and gates the timer and
		/// the answer and token handlers.
		/// </summary>
		private volatile string currentId = null;

		private class Invitation
		{
			public string Id;
			public string Inviter;
			public string[] Invited;
			public string map;
			public MatchmakingMode Mode;
			public string InviterID;
			public string[] InvitedID;
			public RoomTag RoomTag;

			public override string ToString()
			{
				// For example, Id "5@a" with Invited ["b","c"] gives "5@ab;c".
				return Id + string.Join(";", Invited);
			}


		}

		private class InvitationAnswer
		{
			public string Id;
			public string From;
			public bool Answer;
		}

		private class TokenMsg
		{
			public string Id;
			public string Token;
			public string Server;
		}

		private Invitation CurrentInvitation = null;
		private bool amICurrentInviter = false;
		public bool HasFriendsInParty
		{
			get
			{
				return CurrentInvites != null && CurrentInvites.Count > 0;
			}
		}

		public bool CanInviteOrBeInvited
		{
			get
			{
				if (GameStateManager.Current.Type != GameStateType.MainMenu)
					return false;
				if (currentId != null)
					return false;
				return true;
			}
		}

		public bool Invite(List<XmppContact> friends, string mapName, MatchmakingMode modeTag, RoomTag roomTag)
		{
			if (!CanInviteOrBeInvited)
				return false;
			// Invited and InvitedID come from the same list in the same order, and
			// GenerateInvitesFromInvitation pairs them by index.
			CurrentInvitation = new Invitation()
			{
				Id = GenerateId(),
				Invited = friends.Select(s => s.Name).ToArray(),
				Inviter = messageClient.UserName,
				map = mapName,
				Mode = modeTag,
				InvitedID = friends.Select(s => s.ID.ToString()).ToArray(),
				InviterID = messageClient.UserID,
				RoomTag = roomTag
			};
			amICurrentInviter = true;

			currentId = CurrentInvitation.Id;
			foreach (var user in CurrentInvitation.InvitedID)
			{
				Send(user, CurrentInvitation);
			}

			lastInviteTime = new Stopwatch();
			lastInviteTime.Start();
			// The inviter builds the same party list as invitees, with itself first and already
			// Accepted.
			GenerateInvitesFromInvitation(CurrentInvitation);
			return true;
		}

		public void AnswerToCurrentInvite(bool accept)
		{
			var obj = new InvitationAnswer()
			{
				Answer = accept,
				Id = currentId,
				From = myID
			};

			// The answer goes only to the inviter, who relays it.
			Send(CurrentInvitation.InviterID, obj);
			if (accept)
			{
				// The inviter relays an answer to everyone except its sender, so the sender marks
				// its own entry locally.
				var myState = FindFriendOnList(myID);
				if (myState != null)
					myState.State = MatchmakingInviteState.Accepted;
			}
			else
			{
				ResetAll();
			}

		}

		public bool CancelInvitation()
		{
			// Once the whole party has accepted, cancelling is refused.
			if (CurrentInvites.All(p => p.State == MatchmakingInviteState.Accepted))
				return false;
			var obj = new InvitationAnswer()
			{
				From = myID,
				Id = currentId,
			};
			// Processed locally as a received answer with Answer false, from myID. The handler
			// marks this user Rejected, relays it if this instance is the inviter, and cancels the
			// lobby with a null name.
			InvitaionAnswerReceived(obj);
			return true;
		}

		#region TIMER

		private Timer timeoutTimer;

		private void TimoutCheck(object data)
		{
			// For example, 30000 ms without every answer trips lastInviteTime. After all accept,
			// 15000 ms without a token trips lastWaitingForToken.
			if(currentId != null)
			if ((lastInviteAcceptTime != null && lastInviteAcceptTime.ElapsedMilliseconds > inviteTimeoutInMs) ||
				(lastInviteTime != null && lastInviteTime.ElapsedMilliseconds > inviteTimeoutInMs) ||
				(lastWaitingForToken != null && lastWaitingForToken.ElapsedMilliseconds > waitingForTokenLimitInMs))
			{
				// The task does no work; it only brings CancelLobbyFromUnityThread onto the
				// service callback manager.
				var task = new AsyncTask()
				{
					TaskMethod = () =>
					{
						return null;
					},
					Callback = CancelLobbyFromUnityThread
				};
				PersistentSingleton<ServiceManager>.instance.ServiceCallbackManager.AddTask(task);
				// Clearing these two stopwatches keeps the next ticks from re-queueing on them.
				lastInviteTime = lastInviteAcceptTime = null;
			}
		}

		private void CancelLobbyFromUnityThread(object o, AsyncTask task)
		{
			// After ResetAll, currentId is null, so a cancel queued more than once fires
			// onLobbyCancel only once.
			if(currentId != null)
			{
				ResetAll();
				if (onLobbyCancel != null)
					onLobbyCancel(o == null ? null : o as string);
			}
		}

		#endregion TIMER

		#region SEND_RECEIVE
		void messageClient_OnMessageReceived(string user, string msg)
		{
			ParseMsg(user, msg);
		}

		#endregion SEND_RECEIVE

		#region LOGIC
		private string GenerateId()
		{
			// UTC ticks plus the user name, e.g. "<ticks>@user1".
			return DateTime.UtcNow.Ticks + "@" + messageClient.UserName;
		}

		/// <summary>
		/// Passing false keeps CurrentInvites for entering matchmaking after a successful token
		/// exchange.
		/// </summary>
		public void ResetAll(bool withInvites = true)
		{
			lastInviteAcceptTime = null;
			lastInviteTime = null;
			lastWaitingForToken = null;
			currentId = null;
			amICurrentInviter = false;
			if (withInvites && CurrentInvites != null)
				CurrentInvites.Clear();
		}

		#endregion LOGIC

		private void GetTokenFromMacthmakingAndSendItToUser()
		{
			var me = PlayerManager.GetPlayerData();
			
			// The local player goes first, and invitees are described by name only.
			var friends = new List<PlayerData> { me };
			friends.AddRange(CurrentInvitation.Invited.Select(p => new PlayerData()
			{
				Name = p,
			}));
			// The handler subscribes before the request and unsubscribes itself after either
			// result.
			QuickGameClient.Instance.OnRequestReturn += QuickGameClient_OnRequestReturn;
			var tag = CurrentInvitation.RoomTag;
			QuickGameClient.Instance.RequestRoom(me, friends, CurrentInvitation.map, tag, null);
		}

		void QuickGameClient_OnRequestReturn(QuickgameOperationCodes operation, QuickgameStatus code, string gameid, string serverAddress)
		{
			if (code == QuickgameStatus.Success)
			{
				var tokenMsq = new TokenMsg()
				{
					Id = currentId,
					Token = gameid,
					Server = serverAddress
				};
				foreach (var user in CurrentInvitation.InvitedID)
				{
					Send(user, tokenMsq);
				}
				// Clears the wait state but keeps CurrentInvitation, whose Mode is read next.
				ResetAll(false);
				NetworkManager.instance.LocalPlayer.IsTeam = true;
				UIPlayMenu.instance.EnterMatchmaking(CurrentInvitation.Mode, false);
			}
			else
			{
				if (onLobbyCancel != null)
					onLobbyCancel(null);
				ResetAll(); 
				Debug.LogError("Receiving gameID from matchmaking FAILED");
			}

			QuickGameClient.Instance.OnRequestReturn -= QuickGameClient_OnRequestReturn;
		}

		#region MESSAGE

		private void Send(string userID, object obj)
		{
			string objJson = JsonWriter.Serialize(obj);
			// For example, "<matchmaking>InvitationAnswer{...}".
			string msg = systemToken + obj.GetType().Name + objJson;

			messageClient.SendMessage(userID, msg);
		}

		private void ParseMsg(string from, string msg)
		{
			if (msg.Contains(systemToken))
			{
				var something = msg.IndexOf('{');
				// The type name is the text between the marker's end (13 characters) and the first
				// '{'. The JSON starts at that brace.
				var type = msg.Substring(systemTokenLength, something - systemTokenLength);
				var dataJson = msg.Substring(something);
				// Unknown type names are ignored.
				switch (type)
				{
					case "Invitation":
						InvitaionReceived(JsonReader.Deserialize<Invitation>(dataJson));
						break;
					case "InvitationAnswer":
						InvitaionAnswerReceived(JsonReader.Deserialize<InvitationAnswer>(dataJson));
						break;
					case "TokenMsg":
						TokenReceived(JsonReader.Deserialize<TokenMsg>(dataJson));
						break;
				}
			}
			else
			{
				Debug.LogError("message is out of system, from: " + from + "  msg: " + msg);
			}
		}

		#endregion MESSAGE

		#region ON_RECEIVE

		private void InvitaionReceived(Invitation invitation)
		{
			// Accepted when idle, or when the same inviter, compared case-insensitively, replaces
			// an earlier invite.
			if (CanInviteOrBeInvited || (CurrentInvitation != null && invitation.Inviter.ToLower() == CurrentInvitation.Inviter.ToLower())) // my friend overrides his previous invite
			{
				CurrentInvitation = invitation;
				GenerateInvitesFromInvitation(invitation);
				currentId = invitation.Id;
				if(onInvitationReceived!=null)
					onInvitationReceived(invitation.Inviter, invitation.RoomTag);
				// Starts the 30 s decision limit that TimoutCheck watches.
				lastInviteAcceptTime = new Stopwatch();
				lastInviteAcceptTime.Start();
			}
		}

		private void GenerateInvitesFromInvitation(Invitation invitation)
		{
			// The list is replaced rather than cleared. Entry 0 is the inviter, and invitee i
			// takes Invited[i] and InvitedID[i].
			CurrentInvites = new List<MatchmakingFriend>()
			{
				new MatchmakingFriend()
				{
					Name = invitation.Inviter,
					ID = invitation.InviterID,
					State = MatchmakingInviteState.Accepted,
					RoomTag = invitation.RoomTag,
				}
			};

			for (int i = 0; i < invitation.Invited.Length; i++)
			{
				CurrentInvites.Add(new MatchmakingFriend()
				{
					Name = invitation.Invited[i],
					ID = invitation.InvitedID[i],
					RoomTag = invitation.RoomTag
				});
			}
		}

		private void InvitaionAnswerReceived(InvitationAnswer invitationAnswer)
		{
			// Answers are checked against the active invite id so that late answers to a replaced
			// invite are dropped.
			if (currentId == null)
			{
				Debug.LogError("not waiting for answer");
				return;
			}
			if (currentId != invitationAnswer.Id)
			{
				Debug.LogError("answer from wrong invite");
				return;
			}
			if (CurrentInvites == null)
			{
				Debug.LogError("CurrentInvites null");
				return;
			}
			var allAccepted = true;

			MatchmakingFriend friendWhoReject = null;

			foreach (MatchmakingFriend item in CurrentInvites)
			{
				if (item.ID == invitationAnswer.From) // from this friend
				{
					if (invitationAnswer.Answer)
					{
						item.State = MatchmakingInviteState.Accepted;
						if (onInvitationAccept != null)
							onInvitationAccept(item.Name);
					}
					else
					{
						item.State = MatchmakingInviteState.Rejected;
						friendWhoReject = item;
					}
				}
				else if (amICurrentInviter && item.ID != myID) // it is not from me but i am the guy who get it thus i have to send it to other invitees (can be party of three people)
				{
					Send(item.ID, invitationAnswer);
				}

				// Any entry still pending or rejected keeps the party from starting.
				if (item.State != MatchmakingInviteState.Accepted)
					allAccepted = false;
			}
			if (friendWhoReject != null)
			{
				// A null name tells listeners that this user cancelled; otherwise they get the
				// rejecting friend's name. This runs on the caller's thread, not through the timer
				// task.
				CancelLobbyFromUnityThread(friendWhoReject.ID == myID ? null : friendWhoReject.Name, null);
			}
			if (allAccepted)
			{
				// Only the inviter requests the room. Every member starts the 15 s token wait, so
				// a failed request times out for invitees too.
				if (amICurrentInviter)
					GetTokenFromMacthmakingAndSendItToUser();
				lastInviteAcceptTime = null;
				lastWaitingForToken = new Stopwatch();
				lastWaitingForToken.Start();
			}
		}

		private void TokenReceived(TokenMsg token)
		{
			// Only an invitee with an active invite uses a token; the inviter gets its room from
			// the request callback.
			if (token == null || currentId == null || CurrentInvitation == null || amICurrentInviter)
			{
				Debug.LogError("not waiting for token");
				return;
			}
			if (token.Id != currentId)
			{
				Debug.LogError("token from wrong invite");
				return;
			}
			// Joins with the game id and server address that the inviter's room request returned.
			QuickGameClient.Instance.JoinParty(PlayerManager.GetPlayerData(), token.Token, token.Server, null);
			ResetAll(false);
			NetworkManager.instance.LocalPlayer.IsTeam = true;
			UIPlayMenu.instance.EnterMatchmaking(CurrentInvitation.Mode, false);
		}

		#endregion ON_RECEIVE

		private MatchmakingFriend FindFriendOnList(string from)
		{
			return
				CurrentInvites.FirstOrDefault(friend => friend.ID == from);
		}

		public void Dispose()
		{
			if(timeoutTimer != null)
				timeoutTimer.Dispose();
			timeoutTimer = null;
			// Clearing Instance lets Create build a new instance.
			Instance = null;
		}

	}
}
