/*
 * Conquest point contract that exposes read-only CaptureWaitTime and LockTime. It also exposes
 * settable capture progress, team fields and last capture time, which implementations update.
 */
using Assets._Client;
using Assets._Controllable.BasicEntity;

public interface IConquestPointControllable : IAttackerControllable
{
    float CaptureWaitTime { get; }
    float LockTime { get; }
    
    float CaptureProgress { get; set; }
    Team CurrentTeamColor { get; set; }
    Team LastCaptureTeam { get; set; }
    Team CapturingTeam { get; set; }
    float LastCaptureTime { get; set; }

    bool CaptureNeuralTeamOnUnlock { get; }
    Skill SkillOnCapture { get; }
}
