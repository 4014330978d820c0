/*
 * Serializes a conquest point's capture state into a Photon hashtable for network sending: the
 * base attacker properties are written first, then capture progress, current team color, capturing
 * team, last capturing team and last capture time.
 */
using Assets._Network.Sender.BasicEntity;
using Assets._Network.Codes;
using ExitGames.Client.Photon;

class ConquestPointSender : AttackerSender
{
    readonly ConquestPoint conquestPoint;
	
	public ConquestPointSender (ConquestPoint entity) : base(entity)
	{
		conquestPoint = entity;
	}
	
	public override void GetAllProperties (Hashtable toSendHashtable)
	{
		// Base entries go in first, so a later assignment under the same key replaces them.
		base.GetAllProperties (toSendHashtable);
        toSendHashtable[EntityProperty.CaptureProgress] = conquestPoint.CaptureProgress;
        toSendHashtable[EntityProperty.CurrentTeamColor] = conquestPoint.CurrentTeamColor;
        toSendHashtable[EntityProperty.CapturingTeam] = conquestPoint.CapturingTeam;
        toSendHashtable[EntityProperty.LastCaptureTeam] = conquestPoint.LastCaptureTeam;
        toSendHashtable[EntityProperty.LastCaptureTime] = conquestPoint.LastCaptureTime;
    }

}
