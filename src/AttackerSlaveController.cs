/*
 * Applies networked attack state to a remotely driven attacker. Property updates set the last cast
 * skill, the attack target and the attack mode. Action updates turn a skill action into a local
 * skill use, built from the positions and target carried in the same table. Both overrides pass
 * the table on to the base class, so subclasses see the same data. In the target and skill keys,
 * -1 means none.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controller.Dispatcher;
using Assets._Debug;
using ExitGames.Client.Photon;
using UnityEngine;

internal abstract class AttackerSlaveController : EntitySlaveController {
	/// <summary>
	/// These keys are local to this class and differ from the CommandProperty codes, so the two
	/// must not be mixed.
	/// </summary>
	private const byte ActionKey = 2;
	private const byte SkillIdKey = 3;
	private const byte SkillTargetIdKey = 6;
	private const byte SkillTargetPositionKey = 7;
	private const byte SkillBeginPosKey = 8;
	private const byte SkillEndPosKey = 9;
	private const byte SkillPointsKey = 10;
	private const byte TargetIdKey = 12;
	private const byte AttackModeKey = 28;
	private const byte CastedSkillKey = 61;
	private const byte SkillActionCode = 0;
	
	protected abstract IAttackerControllable Attacker { get; }

	/// <summary>
	/// Starts every remote attacker in Auto mode until a property update overrides it.
	/// </summary>
	public override void Initialize() {
		base.Initialize();

		Attacker.AttackMode = AttackMode.Auto;
	}

	protected override Hashtable UpdateProperties(Hashtable hashtable, bool overdue) {
		// The cast skill is read before the base update, while the target and mode are read from
		// the table that the base returns afterwards.
		if(hashtable.ContainsKey(CastedSkillKey)) {
			int skillId = (int)hashtable[CastedSkillKey];
			// A skill id of -1 clears the last cast skill.
			Attacker.LastCastedSkill = (skillId != -1) ? Attacker.GetSkill(skillId) : null;
		}

		hashtable = base.UpdateProperties(hashtable, overdue);

		if(hashtable.ContainsKey(TargetIdKey)) {
			int targetId = (int)hashtable[TargetIdKey];
			// A target id of -1 clears the target; otherwise the entity is looked up by id.
			Attacker.AttackTarget = (targetId == -1) ? null : Singleton<EntityManager>.instance.GetEntity(targetId);
		}

		if(hashtable.ContainsKey(AttackModeKey))
			Attacker.AttackMode = (AttackMode) (byte) hashtable[AttackModeKey];

		return hashtable;
	}

	/// <summary>
	/// Called when this entity performs an action.
	/// Use this function to add other custom actions.
	/// </summary>
	/// <param name="hashtable">The details of the action performed by this entity, including the action itself.</param>
	protected override Hashtable PlayAction(Hashtable hashtable) {
		if (hashtable.Contains(ActionKey))
		{
		    // Only action code 0 is treated as a skill cast; other actions go straight to the base
		    // class.
		    if ((byte)hashtable[ActionKey] == SkillActionCode)
		    {
		    	int skillId = hashtable.ContainsKey(SkillIdKey) ? (int) hashtable[SkillIdKey] : -1;

		    	Skill skill = null;
		    	if(skillId != -1) {
		    		skill = Attacker.GetSkill(skillId);
		    	}

		    	// An unknown or missing skill id logs a warning and returns early, so
		    	// base.PlayAction is skipped for that table.
		    	if (skill == null) {
		    		DebugManager.LogWarning("Remote skill id: " + skillId + " cast error in " + this.Attacker, null, null);
		    		return hashtable;
		    	}
		    	
		        SkillParams skillData = GetSkillData(hashtable);
		        Attacker.UseSkill(skill, skillData, true);
		    }
		}

		return base.PlayAction(hashtable);
	}

	/// <summary>
	/// Each field is filled only when its key is present, and missing fields keep SkillParams
	/// defaults.
	/// </summary>
	protected SkillParams GetSkillData(Hashtable data) {
		SkillParams skillData = new SkillParams();
		if (data.Contains(SkillTargetIdKey))
		    skillData.targetEntity = Singleton<EntityManager>.instance.GetEntity((int)data[SkillTargetIdKey]);

		if (data.Contains(SkillTargetPositionKey))
		    skillData.targetPosition = (Vector3)data[SkillTargetPositionKey];

		if (data.Contains(SkillBeginPosKey))
			skillData.startPosition = (Vector3)data[SkillBeginPosKey];

		if (data.Contains(SkillEndPosKey))
			skillData.endPosition = (Vector3)data[SkillEndPosKey];

		if (data.Contains(SkillPointsKey))
			skillData.points = (Vector3[]) data[SkillPointsKey];

		return skillData;
	}
}
