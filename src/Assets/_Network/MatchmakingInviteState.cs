/*
 * An invite is Pending, Accepted or Rejected, numbered 0 to 2.
 */
using ExitGames.Client.Photon;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Network.Codes;
using Assets._Controller.Dispatcher;

namespace Assets._Network
{
    public enum MatchmakingInviteState { Pending, Accepted, Rejected };
}
