using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets.game;
using UnityEngine;

/// <summary>
/// Master side of a conquest point: heroes of one team standing in its range fill the capture
/// progress over its capture time, which an enemy's presence halts and an empty point lets fall
/// back. A capture locks the point for its lock time; the values go to the slaves through the
/// point's own synced properties.
/// </summary>
public class ConquestPointMasterController : AttackerMasterController
{
    private bool wasLocked = true;

    public override IEntityControllable Entity { get { return ConquestPoint; } }
    protected override IAttackerControllable Attacker { get { return ConquestPoint; } }

    protected ConquestPoint ConquestPoint { get; set; }

    public override void Initialize()
    {
        ConquestPoint = GetEntityComponent<ConquestPoint>();
        if (NetworkManager.instance.isMultiplayer)
            ConquestPoint.Sender = new ConquestPointSender(ConquestPoint);

        base.Initialize();

        ConquestPoint.IsAutoTargetEnabled = false;
    }

    public override void UpdateController()
    {
        base.UpdateController();

        if (ConquestPoint.IsAlive)
            UpdateCapture();
    }

    private void UpdateCapture()
    {
        if (ConquestPoint.IsLocked)
        {
            wasLocked = true;
            SetCapturing(Team.None, 0);
            return;
        }

        if (wasLocked)
        {
            wasLocked = false;
            if (ConquestPoint.CaptureNeuralTeamOnUnlock && ConquestPoint.LastCaptureTeam != Team.None)
            {
                ConquestPoint.LastCaptureTeam = Team.None;
                ConquestPoint.CurrentTeamColor = Team.None;
            }
        }

        Team present = Team.None;
        bool contested = false;
        foreach (Entity hero in Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero))
        {
            if (!hero.IsAlive || !ConquestPoint.HasInRange(hero, ConquestPoint.AttackRange))
                continue;
            if (present == Team.None)
                present = hero.EntityTeam;
            else if (present != hero.EntityTeam)
                contested = true;
        }

        if (contested)
            return;

        float step = Time.deltaTime / Mathf.Max(ConquestPoint.CaptureWaitTime, 0.01f);
        if (present != Team.None && present != ConquestPoint.LastCaptureTeam)
        {
            float progress = ConquestPoint.CapturingTeam == present ? ConquestPoint.CaptureProgress : 0;
            SetCapturing(present, Mathf.Min(1, progress + step));
            if (ConquestPoint.CaptureProgress >= 1)
                Capture(present);
        }
        else if (ConquestPoint.CaptureProgress > 0)
        {
            float progress = Mathf.Max(0, ConquestPoint.CaptureProgress - step);
            SetCapturing(progress > 0 ? ConquestPoint.CapturingTeam : Team.None, progress);
        }
    }

    private void SetCapturing(Team team, float progress)
    {
        if (ConquestPoint.CapturingTeam != team)
            ConquestPoint.CapturingTeam = team;
        ConquestPoint.CaptureProgress = progress;
    }

    private void Capture(Team team)
    {
        // The colour and the lock come first: the point's visual reads them when its last team
        // changes, as the slaves apply them.
        ConquestPoint.CurrentTeamColor = team;
        ConquestPoint.LastCaptureTime = Singleton<GameManager>.instance.GameCurrentTime;
        ConquestPoint.LastCaptureTeam = team;
        SetCapturing(Team.None, 0);
        wasLocked = true;

        if (ConquestPoint.SkillOnCapture != null)
            ConquestPoint.UseSkill(ConquestPoint.SkillOnCapture);
    }
}
