/*
 * Loads skill definitions from InitDataManager into a name-keyed dictionary, builds Skill objects
 * from one shared prefab, and tracks live skills by global id so run requests can find and
 * activate them. CreateSkill loads the definitions on first use. SetupSkillForGlobalId registers a
 * skill under an id, RunSkill looks it up and activates it according to its targeting type, and
 * DestroySkill unregisters it and destroys it after a delay. OnDestroy clears the static tables
 * and drops the interpreter.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Common;
using UnityEngine;
using System.Linq;
using Assets._Controllable.BasicEntity;


/// <summary>
/// Class to create and track existing skills.
/// </summary>
public class SkillManager : Singleton<SkillManager>
{
    public Skill skillPrefab; //Prefab for all skills.

    private Dictionary<string, SkillData> skillsData; //SkillName <-> Skill data.
    /// <summary>
    /// Stays null until InitSkills runs, so the lookup, registration and removal methods need
    /// InitSkills to have run first, either directly or through CreateSkill.
    /// </summary>
    private Hashtable skills = null; //GlobalID <-> existing skill.

    public static Hashtable BansheePossesions = null;
    public static Hashtable OperatorBreachStacks = null;
    public static Hashtable ZoltanSpinningBullets = null;

	public static AbilityCalculator.AbilityInterpreter Interpreter = null;

	protected override void Awake()
    {
        // Created before base.Awake, and set back to null in OnDestroy.
        Interpreter = new AbilityCalculator.AbilityInterpreter();
        base.Awake();
    }

    public Dictionary<string, SkillData> SkillsData
    {
        get { return skillsData; }
    }

    /// <summary>
    /// Initialize all skills. Read from file which skills are available, create one skill object for each available, with name = skillName.
    /// </summary>
    public void InitSkills()
    {
        var init = FindObjectOfType(typeof(InitDataManager)) as InitDataManager;

        skillsData = new Dictionary<string, SkillData>();
        for (int i = 0; i < init.Skills.Length; i++)
        {
            // Assigning through the indexer means a duplicate skill name overwrites the earlier
            // entry, so the last one wins.
            skillsData[init.Skills[i].skillName] = init.Skills[i];
        }
        // Calling InitSkills again replaces the table and drops every skill registered before.
        skills = new Hashtable();
    }

    /// <summary>
    /// Static, so the count is shared across manager instances and is never reset here.
    /// </summary>
    static int skillCounter = 0;

    /// <summary>
    /// Create a skill. As side effect - add it to skills.
    /// </summary>
    /// <returns></returns>
    public static Skill CreateSkill(string skillName, IAttackerControllable owner)
    {
        if (Singleton<SkillManager>.instance.skillsData == null)
        {
            Singleton<SkillManager>.instance.InitSkills();
        }
        var skill = Instantiate(Singleton<SkillManager>.instance.skillPrefab) as Skill;
        SkillData skillData;

        // For an unknown name, the freshly instantiated prefab is destroyed so it does not linger,
        // and the caller gets null.
        if (!Singleton<SkillManager>.instance.skillsData.TryGetValue(skillName, out skillData))
        {
            Debug.LogError("Unable to get skill data for: \"" + skillName + "\"");
            if (skill != null)
                Destroy(skill.gameObject);
            return null;
        }

        skill.Initialize(owner, skillData);
        if (owner.Controller.IsEntityMaster)
        {
            // Ids are only assigned on the entity master. The pre-increment makes the first id 1.
            skill.GlobalId = ++skillCounter;
        }



        return skill;
    }

    [System.Obsolete("Use public SkillEffect CreateOneTimeSkill(string skillName, IAttackerControllable owner, int skillLvl = 1)")]
    public Skill CreateOneTimeSkill(string skillName, int skillLvl, IAttackerControllable owner)
    {
        Skill skill = CreateSkill(skillName, owner);
        if (skill == null)
            return null;
        skill.Level = skillLvl;
        DestroySkill(skill);
        return skill;
    }

    public Skill CreateOneTimeSkill(string skillName, IAttackerControllable owner, int skillLvl = 1)
    {
        var skill = CreateSkill(skillName, owner);
        if (skill == null)
            return null;
        skill.Level = skillLvl;
        // The returned skill stays usable for a short time, because DestroySkill delays the actual
        // destruction by 5 seconds.
        DestroySkill(skill);
        return skill;
    }
    

    public void DestroySkill(Skill skill)
    {
		if (skill == null)
			return;

        skills.Remove(skill.GlobalId);

		// The 5-second delay lets effects that are still running finish before the GameObject goes
		// away.
		Destroy(skill.gameObject, 5);
    }

    #region Skill activation

    public void SetupSkillForGlobalId(int globalId, Skill skill)
    {
        skills[globalId] = skill;
    }

    public Skill GetSkill(int globalId)
    {
        // A missing key gives null from the Hashtable, and "as" turns a non-Skill value into null,
        // so callers only need a null check.
        return skills[globalId] as Skill;
    }

    public void RunSkill(SkillRunData skillRunData)
    {
        Skill skill = GetSkill(skillRunData.skillGlobalId);

        if (skill == null)
        {
            Debug.LogWarning(string.Format("Unable to run skill {0} because it does not exists", skillRunData.skillGlobalId));
            return;
        }

        // Line reads two positions and Pos reads one, so positionData must hold at least that
        // many. Targeting types not listed here do nothing.
        switch (skill.TargetingType)
        {
            case Skill.TargetType.None:
                skill.Activate();
                break;
            case Skill.TargetType.Entity:
                skill.Activate(skillRunData.entityTarget);
                break;
            case Skill.TargetType.Pos:
                skill.Activate(skillRunData.positionData[0]);
                break;
            case Skill.TargetType.Line:
                skill.Activate(skillRunData.positionData[0], skillRunData.positionData[1]);
                break;
            case Skill.TargetType.Curve:
                skill.Activate(skillRunData.positionData);
                break;
        }
    }
    #endregion

    /// <summary>
    /// Empty tables, clear caches.
    /// </summary>
    protected override void OnDestroy()
    {
        // These tables are static, so they outlive this instance unless they are cleared here.
        if (BansheePossesions != null) BansheePossesions.Clear();
        if (OperatorBreachStacks != null) OperatorBreachStacks.Clear();
        if (ZoltanSpinningBullets != null) ZoltanSpinningBullets.Clear();
        if (ScriptableSkills.SuccubSkillSupport.emitters != null) ScriptableSkills.SuccubSkillSupport.emitters.Clear();
        Interpreter = null;
        base.OnDestroy();
    }
}
