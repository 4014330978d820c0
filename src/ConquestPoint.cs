/*
 * A capturable map point. Its capture state (progress, current colour, capturing team, last
 * capturing team, last capture time) lives in properties that report each change through
 * OnPropertyChanged before storing it. PostInitialize resets that state and creates up to two
 * skills from the configured names. UpdateEntity then reapplies the boost skill's ally boosts to
 * the last capturing team's non-building entities once per cooldown. Locking follows GameManager's
 * match clock, and a static list of live points lets them all be enabled or disabled together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void OnLastCaptureTeamChange( Assets._Client.Team teamBefore, Assets._Client.Team teamAfter );

public class ConquestPoint : Assets._Controllable.BasicEntity.Attacker, IConquestPointControllable, Assets._Others.Interfaces.ISkinLoadable {
	public ConquestPointType conquestType;
	public float maxCaptureTime;
	public float captureLockTime;
	public string skillBoostName, skillOnCaptrueName;
	public bool captureNeuralTeamOnUnlock;

	/// <summary>
	/// Default first capture time in seconds of match time, 300.
	/// </summary>
	public float startCaptureTime = 5.0f * 60.0f;
	
	public event OnLastCaptureTeamChange onLastCaptureTeamChange;
	public event System.Action<float> onCaptureProgressChange;

	private Assets._Client.Team lastCaptureTeam;
	private Assets._Client.Team captureTeam;
	private Assets._Client.Team _capturingTeam;
	private float captureProgress;
	private float _lastCaptureTime;
	private List<Assets._Controllable._EntityPreferences.EntityBoost> boosts;
	private Skill skillBoost;
	private Skill skillOnCapture;
	private float lastBoostUpdate;

	/// <summary>
	/// Shared by all points; filled in Awake and emptied in OnDestroy, and DisableAll and EnableAll
	/// walk it.
	/// </summary>
	public static List<ConquestPoint> instances;
	protected ConquestVisual conquestVisual;

	public override void Awake() {
		base.Awake();
		EntityType = Assets._Controllable.BasicEntity.EType.ConquestPoint;
		if (instances == null) {
			instances = new List<ConquestPoint>();
		}
		instances.Add(this);
	}

	protected override void InitVisuals(EntityInitValues initVals) {
		entityVisual = this.AddComponentIfMissing<ConquestVisual>().Initialize(this, initVals);
		conquestVisual = (ConquestVisual) entityVisual;
		attackerVisual = (AttackerVisual) entityVisual;
	}

	public override void PostInitialize() {
		base.PostInitialize();
		LastCaptureTeam = Assets._Client.Team.None;
		CurrentTeamColor = Assets._Client.Team.None;
		CaptureProgress = 0;
		// Chosen so the first lock ends exactly at startCaptureTime: IsLocked checks
		// LastCaptureTime + LockTime, for example 300 − 60 + 60 = 300 s.
		LastCaptureTime = startCaptureTime - captureLockTime;
	    if (!string.IsNullOrEmpty(skillBoostName))
	    {
            skillBoost = SkillManager.CreateSkill(skillBoostName, this);
            boosts = skillBoost.AllyBoosts;
	    }
	    if (!string.IsNullOrEmpty(skillOnCaptrueName))
	    {
            skillOnCapture = SkillManager.CreateSkill(skillOnCaptrueName, this);
	    }
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		instances.Remove(this);
	}

	public override void UpdateEntity(bool updateState) {
		base.UpdateEntity(updateState);
		// Boosts apply only when a boost skill exists, its cooldown has passed since the last
		// pass, and some team holds the point.
		if (skillBoost && (lastBoostUpdate + skillBoost.CoolDown) < Time.time && LastCaptureTeam != Assets._Client.Team.None) {
			ICollection<Assets._Controllable.BasicEntity.Entity> list = EntityManager.instance.GetEntitiesOfTeam(LastCaptureTeam);
			foreach (var e in list) {
				if (!e.IsBuilding) {
					e.Controller.HandleEntityBoosts(boosts);
				}
			}
			lastBoostUpdate = Time.time;
		}
	}
#region Properties
	public float CaptureProgress {
		get {
			return captureProgress;
		}
		set {
			// Equal values are ignored, so neither the property report nor onCaptureProgressChange
			// fires; this == null uses Unity's check for a destroyed object.
			if (this == null || (captureProgress == value)) return;
			OnPropertyChanged(Assets._Network.Codes.EntityProperty.CaptureProgress, value, true);
			captureProgress = value;
            if (onCaptureProgressChange != null) onCaptureProgressChange(value);
		}
	}
	protected override void OnStateChange(Assets._Controllable.BasicEntity.EntityState before, Assets._Controllable.BasicEntity.EntityState after) {
		base.OnStateChange(before, after);
	}
	public Assets._Client.Team CurrentTeamColor {
		get {
			return captureTeam;
		}
		set {
			OnPropertyChanged(Assets._Network.Codes.EntityProperty.CurrentTeamColor, value, true);
			captureTeam = value;
		}
	}
	public Assets._Client.Team CapturingTeam {
		get {
			return _capturingTeam;
		}
		set {
			OnPropertyChanged(Assets._Network.Codes.EntityProperty.CapturingTeam, value, true);
			_capturingTeam = value;
		}
	}
	public Assets._Client.Team LastCaptureTeam {
		get {
			return lastCaptureTeam;
		}
		set {
			// Unlike CaptureProgress, this setter reports the change and raises
			// onLastCaptureTeamChange even when the team is the same, passing the previous and the
			// new team.
			OnPropertyChanged(Assets._Network.Codes.EntityProperty.LastCaptureTeam, value, true);
			Assets._Client.Team before = lastCaptureTeam;
			lastCaptureTeam = value;
			if (onLastCaptureTeamChange != null) {
				onLastCaptureTeamChange(before, lastCaptureTeam);
			}
		}
	}
	/// <summary>
	/// Ids mirror GetSkill: 0 for the boost skill, 1 for the capture skill, and -1 for any other
	/// skill.
	/// </summary>
	public override int FindSkillId(Skill skill) {
		if (skill == skillBoost) {
			return 0;
		} else if (skill == skillOnCapture) {
			return 1;
		}
		return -1;
	}

	public override Skill GetSkill(int id) {
		switch (id) {
			case 0: return skillBoost;
			case 1: return skillOnCapture;
			default:
				Debug.LogWarning("Not found skill " + id);
				return null;
		}
	}
	public float LastCaptureTime {
		get {
			return _lastCaptureTime;
		}
		set {
			OnPropertyChanged(Assets._Network.Codes.EntityProperty.LastCaptureTime, value, true);
            _lastCaptureTime = value;
		}
	}

	public float CaptureWaitTime {
		get {
			return maxCaptureTime;
		}
	}

	public float LockTime {
		get {
			return captureLockTime;
		}
	}

	public bool IsLocked {
		get {
			// Locked for LockTime seconds of match time after LastCaptureTime; for example,
			// captured at 400 with a lock of 30, it stays locked until 430.
			return (Assets.game.GameManager.instance.GameCurrentTime < LastCaptureTime + LockTime);
		}
	}

	public bool IsUnlocked {
		get {
			return !IsLocked;
		}
	}

	public ConquestVisual ConquestVisual {
		get {
			return conquestVisual;
		}
	}
	public bool CaptureNeuralTeamOnUnlock {
		get {
			return captureNeuralTeamOnUnlock;
		}
	}

	public Skill SkillOnCapture {
		get {
			return skillOnCapture;
		}
	}
#endregion
	public string SkinName {
		get {
			return "SkinConquest";
		}
	}
#region static
	public static void DisableAll() {
		foreach (ConquestPoint conquestPoint in instances) {
			// Switches off the controller of every registered point; the list must already exist
			// from at least one Awake.
			conquestPoint.controller.enabled = false;
		}
	}
	public static void EnableAll() {
		foreach (ConquestPoint conquestPoint in instances) {
			conquestPoint.controller.enabled = true;
		}
	}
	#endregion
}
