/*
 * Turns entity combat events into timestamped, color-tagged battle log lines kept in a static
 * history and forwarded to a HUD panel. Start subscribes to GameManager events and registers a
 * console command. Each game start hooks the hit, support, spawn, death, level-up and kill
 * callbacks of the entities existing at that moment, and game end or quit unhooks the entities
 * existing then. Each handler checks its switch and needs a tracked hero and, where a skill is
 * involved, a listed skill name; it then builds text with the ColorFor helpers and passes it to
 * LogMessage. Boost changes arrive through SimplePreferenceLogger calling Log_BoostReceive and
 * Log_BoostRemove.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._GUI;
using Assets.game;
using _GUI._Daikon.HUD;
using UnityEngine;

public class BattleLogger : Singleton<BattleLogger> {

#region constants
	private const string logConstructionFormat = "{0} {1}";
	
	private const string formatLogTime = "[{0:D2}:{1:D2}.{2:D3}]";
	/// <summary>
	/// RGB components are written as two-digit uppercase hex, e.g. 255,128,0 gives "[color
	/// #FF8000]text[/color]".
	/// </summary>
	private const string formatLogColor = "[color #{0:X2}{1:X2}{2:X2}]{3}[/color]";
	
	private const string formatLog_PlayerName = "{0} ({1})";
	private const string formatLog_hit = "{0} hits {1} for {2} damage {3}.";
	private const string formatLog_hitWithSkill = "{0} hits {1} with {2} for {3} damage {4}.";
	private const string formatLog_heal = "{0} heals {1} with {2} for {3} hp {4}.";
	private const string formatLog_healSelf = "{0} heals self with {1} for {2} hp {3}.";
	private const string formatLog_dmg = "{0:F0}";
	private const string formatLog_hpChange = "({0:F0} -> {1:F0})";
	private const string formatLog_boostChange = "{0:F0}% ({1:F0}%)";
	private const string formatLog_boostChangeShort = "{0:F0}%";
	private const string formatLog_spawn = "{0} spawned.";
	private const string formatLog_death = "{0} died.";
	private const string formatLog_levelUp = "{0} level up.";
	private const string formatLog_kill = "{0} killed by {1}.";
	private const string formatLog_boostRecieve = "{0} gain {1} {2} from {3} {4}";
	private const string formatLog_boostRemove = "{0} loses {1} {2} from {3} after {4} seconds {5}";
	private const string formatLog_boostEnd = "{0} loses completly {1} boost({2:F2} seconds)";
	private const string formatLog_usedItem = "{0} uses {1}.";
#endregion

	public HUDBattleLog HudBattleLog;

#region log state
	static bool displayBattleLog;
    /// <summary>
    /// Static, so lines outlive a single BattleLogger instance and a single match until Clear runs;
    /// nothing here trims it.
    /// </summary>
    public static List<string> LogHistory = new List<string>();
	public static bool DisplayBattleLog {
		get {
			return displayBattleLog;
		}
		// The value is stored even with no HUD assigned; with a HUD, true shows the toggle button
		// and console and false hides both.
		set {
			displayBattleLog = value;
			if (Singleton<BattleLogger>.instance.HudBattleLog != null)
				if (value)
					Singleton<BattleLogger>.instance.HudBattleLog.DisplayLog();
				else
					Singleton<BattleLogger>.instance.HudBattleLog.HideLog();
		}
	}

	[HeaderAttribute("Global switch")]
	public bool	b_printLog = true;
	
	[HeaderAttribute("Local switches")]
	public bool b_logHits = true;
	public bool	b_logHeals = true;
	public bool	b_logBoostsRecieve = true;
	public bool	b_logBoostsRemove = true;
	public bool	b_logSpawns = true;
	public bool	b_logDeaths = true;
	public bool	b_logLevelUps = true;
	public bool	b_logKills = true;
	/// <summary>
	/// Ids of the heroes present at game start; every log handler drops an event unless a hero in
	/// this set is involved.
	/// </summary>
	public HashSet<int> b_logHeroes = new HashSet<int>();
    [HideInInspector]
	public string[] b_logSkillsSerialize = {};
    /// <summary>
    /// Rebuilt from b_logSkillsSerialize at each game start, so direct changes to this set are
    /// overwritten then.
    /// </summary>
    public HashSet<string> b_logSkills = new HashSet<string>();
	
	[EnumerateArray(typeof(BoostType))]
	[SerializeField]
	public bool[] b_logBoosts = new bool[28];
#endregion

#region format
	[HeaderAttribute("Colors")]
	public Color32	color_default;
	public Color32	color_time;
	public Color32	color_hit;
	public Color32	color_heal;
	public Color32 color_kill;
	public Color32  color_hpChange;
	public Color32	color_boost;
	public Color32 color_boostChange;

#endregion

	/// <summary>
	/// Handler for the "clearBattleLog" debug console command registered in Start; it empties the
	/// HUD and the history and returns the reply text.
	/// </summary>
	private static object CommandCallback(string[] args) {
		Clear();
		return "cleared";
	}

	public static void Clear(){
		if(Singleton<BattleLogger>.instance.HudBattleLog != null)
			Singleton<BattleLogger>.instance.HudBattleLog.Clear();
		LogHistory.Clear();
	}

#region initiation
	private void Start() {
		AddGameManagerEvents();
		DebugConsole.RegisterCommand("clearBattleLog", CommandCallback);
	}
	private void AddGameManagerEvents() {
		GameManager.instance.onGameStartEvent += OnGameStart;
		GameManager.instance.onGameEndEvent += OnGameEnd;
		GameManager.instance.onGameQuit += OnGameEnd;
	}
	protected override void OnDestroy() {
		base.OnDestroy();
	}
#endregion
#region event handler
	private void OnGameStart() {
		AddEventHandlers();
	}
	/// <summary>
	/// Matches the game-end event signature; its Team and float arguments are ignored, so end and
	/// quit lead to the same unhooking.
	/// </summary>
	private void OnGameEnd(Team t, float time) {
        OnGameEnd();
	}
    private void OnGameEnd() {
        RemoveEventHandler();
    }
    
    /// <summary>
    /// Tracks the match's heroes and the skills the settings name, and listens to the entities the
    /// match holds at its start.
    /// </summary>
    private void AddEventHandlers()
    {
        b_logSkills = new HashSet<string>(b_logSkillsSerialize);
        b_logHeroes.Clear();
        // Only heroes get a boost logger and a place in the tracked set, but the hooks below go on
        // every entity, so hits between a hero and any other entity are seen; entities created
        // after this point are not hooked.
        foreach (Entity hero in EntityManager.instance.GetEntitiesOfType(EType.Hero))
        {
            b_logHeroes.Add(hero.Id);
            hero.AddBoostLogger(this);
        }
        foreach (Entity entity in EntityManager.instance.GetAllEntities())
        {
            entity.onRecieveHit += Log_Hit;
            entity.onRecieveSupport += Log_Support;
            entity.onRespawn += Log_HeroSpawn;
            entity.onDeath += Log_HeroDeath;
            entity.onLevelUp += Log_HeroLevelUp;
        }
        EntityManager.instance.NotifyAboutDeathCallback += Log_HeroKilled;
    }
    
    /// <summary>
    /// Unhooks the entities present at game end, which need not be the same set that was hooked at
    /// game start.
    /// </summary>
    private void RemoveEventHandler()
    {
        foreach (Entity entity in EntityManager.instance.GetAllEntities())
        {
            entity.onRecieveHit -= Log_Hit;
            entity.onRecieveSupport -= Log_Support;
            entity.onRespawn -= Log_HeroSpawn;
            entity.onDeath -= Log_HeroDeath;
            entity.onLevelUp -= Log_HeroLevelUp;
        }
        EntityManager.instance.NotifyAboutDeathCallback -= Log_HeroKilled;
    }
    
	private void Log_Hit(IEntityControllable sender, float damage, IAttackerControllable attacker, Skill skill) {
		if(!b_logHits) return;
		
		// Damage is rounded before the zero test, so 0.4 becomes 0 and is dropped while 12.6
		// becomes 13 and is logged as 13.
		damage = Mathf.Round(damage);
		if(Mathf.Approximately(damage, 0)) return;
		
		// Logged when either the target or the attacker is tracked; a hit with a skill also needs
		// the skill's name in b_logSkills, while a plain hit needs none.
		if(!b_logHeroes.Contains(sender.Id) && !b_logHeroes.Contains(attacker.Id)) return;
		if(skill && !b_logSkills.Contains(skill.SkillName)) return;

		// The shown change runs from the target's Life at callback time to that value minus the
		// damage, e.g. 100 and 13 give "(100 -> 87)".
		float hp = sender.Life;
		string targetName = GetIEntityControllableName(sender);
		string senderName = GetIAttackerControllable(attacker);
		string log;
        if(skill) {
           log = string.Format(formatLog_hitWithSkill,
               ColorForText(senderName),
               ColorForText(targetName),
               ColorForText(skill.LocalizedSkillName),
               ColorForDamage(damage),
               ColorForHPChange(hp, hp - damage));
        } else {
           log = string.Format(formatLog_hit,
               ColorForText(senderName),
               ColorForText(targetName),
               ColorForDamage(damage),
               ColorForHPChange(hp, hp - damage));
        }

		LogMessage(log);
	}
	private void Log_Support(IEntityControllable sender, float damage, IAttackerControllable supporter, Skill skill) {
		if(!b_logHeals) return;
		// Unlike hits, support without a skill is never logged.
		if(!skill) return;

		damage = Mathf.Round(damage);
		if(Mathf.Approximately(damage, 0)) return;
		
		if(!b_logHeroes.Contains(sender.Id) && !b_logHeroes.Contains(supporter.Id)) return;
		if(skill && !b_logSkills.Contains(skill.SkillName)) return;

		float hp = sender.Life;
		string targetName = GetIEntityControllableName(sender);
		string senderName = GetIAttackerControllable(supporter);
		string log;
		// Reference comparison: the self-heal wording applies only when target and supporter are
		// the same object.
		if(sender == supporter) {
			log = string.Format(formatLog_healSelf,
			   ColorForText(senderName),
			   ColorForText(skill.LocalizedSkillName),
			   ColorForHeal(damage),
			   ColorForHPChange(hp, hp + damage));
		} else {
			log = string.Format(formatLog_heal,
			   ColorForText(senderName),
			   ColorForText(targetName),
			   ColorForText(skill.LocalizedSkillName),
			   ColorForHeal(damage),
			   ColorForHPChange(hp, hp + damage));
		}
	
		LogMessage(log);
	}
	public void Log_BoostReceive(Entity sender, EntityBoost boost, float baseV, float before, float after) {
		if(!b_logBoostsRecieve) return;
		
		if(boost.Equals(null) || !b_logHeroes.Contains(sender.Id)) return;
		if(!boost.Skill) return;
		if(!b_logSkills.Contains(boost.Skill.SkillName)) return;
		
		// Worked case: base 10, before 12, after 15 gives change -3, so vBase = -3/10*100 = -30
		// and vAdded = -3/12*100 = -25, shown as "-30% (-25%)".
		float change = before - after;
		if(Mathf.Approximately(change, 0)) return;
		
		// A zero baseV or before with a nonzero change gives an infinite percentage, and
		// ColorForBoostChange then returns an empty string instead of a number.
		float vBase = change / baseV * 100;
		float vAdded = change / before * 100;
		string targetName = GetIEntityControllableName(sender);
		
		string log;
		// Before and after are multiplied by 100 for the hit-point change field, e.g. 0.12 and
		// 0.15 read "(12 -> 15)".
		log = string.Format(formatLog_boostRecieve,
			ColorForText(targetName),
			ColorForBoostChange(vBase, vAdded),
			ColorForBoost(boost),
			ColorForText(boost.Skill.SkillName),
	        ColorForHPChange(before * 100, after * 100));
		
		LogMessage(log);
	}
	public void Log_BoostRemove(Entity sender, EntityBoost boost, float baseV, float before, float after) {
		if(!b_logBoostsRemove) return;
		
		if(boost.Equals(null) || !b_logHeroes.Contains(sender.Id)) return;
		if(!boost.Skill) return;
		if(!b_logSkills.Contains(boost.Skill.SkillName)) return;
		
		// Reversed relative to Log_BoostReceive: change is after minus before, and vAdded divides
		// by the after value.
		float change = after - before;
		if(Mathf.Approximately(change, 0)) return;
		
		float vBase = change / baseV * 100;
		float vAdded = change / after * 100;
		// If DeactivationTime has passed, the full activeTime is reported; otherwise the time
		// since activation, e.g. activeTime 5, DeactivationTime 20, now 18 gives 18 - (20 - 5) = 3
		// seconds.
		float duration = boost.DeactivationTime < Time.time ? boost.activeTime : Time.time - (boost.DeactivationTime - boost.activeTime);
		string targetName = GetIEntityControllableName(sender);
		
		string log;
		log = string.Format(formatLog_boostRemove,
			ColorForText(targetName),
			ColorForBoostChange(vBase, vAdded),
			ColorForBoost(boost),
			ColorForText(boost.Skill.SkillName),
			duration,
	        ColorForHPChange(before * 100, after * 100));
		
		LogMessage(log);
	}
	private void Log_HeroSpawn(IEntityControllable sender) {
		// Spawn, death and level-up lines concern only the entity itself, so it alone must be a
		// tracked hero.
		if(!b_logSpawns || !b_logHeroes.Contains(sender.Id)) return;
		string targetName = GetIEntityControllableName(sender);
		string log = string.Format(formatLog_spawn, ColorForText(targetName));
		LogMessage(log);
	}
	private void Log_HeroDeath(IEntityControllable sender) {
		if(!b_logDeaths || !b_logHeroes.Contains(sender.Id)) return;
		
		string targetName = GetIEntityControllableName(sender);
		string log = string.Format(formatLog_death, ColorForText(targetName));
		LogMessage(log);
	}
	private void Log_HeroLevelUp(IEntityControllable sender) {
		if(!b_logLevelUps || !b_logHeroes.Contains(sender.Id)) return;
		
		string targetName = GetIEntityControllableName(sender);
		string log = string.Format(formatLog_levelUp, ColorForText(targetName));
		LogMessage(log);
	}
	private void Log_HeroKilled(IEntityControllable target, IAttackerControllable attacker, IEnumerable<HitInfo> assisters) {
		// A kill is logged when either the killer or the victim is tracked.
		if(!b_logKills || (!b_logHeroes.Contains(attacker.Id) && !b_logHeroes.Contains(target.Id)))
			return;
		
		string targetName = GetIEntityControllableName(target);
		string senderName = GetIAttackerControllable(attacker);
		string log = string.Format(formatLog_kill, ColorForText(targetName), ColorForText(senderName));
		// The whole sentence is wrapped again in color_kill, so the colored names sit nested
		// inside that outer tag.
		log = ColorForText(log, color_kill);
		
		LogMessage(log);
	}
#endregion

	/// <summary>
	/// Heroes read "EntityName (CharacterName)"; other entities repeat the entity name in both
	/// places, and attackers follow the same rule.
	/// </summary>
	static string GetIEntityControllableName(IEntityControllable entity) {
		if(entity is IHeroControllable) {
			return string.Format(formatLog_PlayerName, entity.EntityName, ((IHeroControllable)entity).CharacterName);
		}
		return string.Format(formatLog_PlayerName, entity.EntityName, entity.EntityName);
	}
	static string GetIAttackerControllable(IAttackerControllable attacker) {
		if(attacker is IHeroControllable) {
			return string.Format(formatLog_PlayerName, attacker.EntityName, ((IHeroControllable)attacker).CharacterName);
		}
		return string.Format(formatLog_PlayerName, attacker.EntityName, attacker.EntityName);
	}

#region log formatting
	/// <summary>
	/// With b_printLog off nothing is stored or shown; otherwise the line gets the time prefix and
	/// goes into LogHistory even when no HUD panel is assigned.
	/// </summary>
	void LogMessage(string log) {
		if(!b_printLog) return;
		log = string.Format(logConstructionFormat, GetTime(), log);
		LogHistory.Add(log);
		if(HudBattleLog != null)
			HudBattleLog.AddMessage(log);
	}
	
	/// <summary>
	/// Hours fold into the minutes field: 3725.5 seconds is 1 h 2 min 5 s 500 ms, printed
	/// "[62:05.500]"; without a GameManager or InGameSettings instance the plain text "[null]" is
	/// used.
	/// </summary>
	string GetTime() {
		if(!GameManager.instance || InGameSettings.currentInstance == null)
			return "[null]";
		TimeSpan time = TimeSpan.FromSeconds(GameManager.instance.GameCurrentGuiTime);
		string _time = ColorForText(string.Format(formatLogTime, time.Minutes + time.Hours * 60, time.Seconds, time.Milliseconds), color_time);
		return _time;
	}
	/// <summary>
	/// Strings longer than three characters get a color from their first three characters: each
	/// char code times 23 keeps its low byte, so 'A' (65) gives 1495, i.e. 215 or D7; equal starts
	/// give equal colors, shorter strings use color_default.
	/// </summary>
	string ColorForText(string text) {
		if(text.Length > 3) {
			byte r, g, b;
			r = (byte)(text[0] * 23);
			g = (byte)(text[1] * 23);
			b = (byte)(text[2] * 23);
			return string.Format(formatLogColor, r, g, b, text);
		} else {
			return ColorForText(text, color_default);
		}
	}
	string ColorForText(string text, Color32 c) {
		return string.Format(formatLogColor, c.r, c.g, c.b, text);
	}
	string ColorForDamage(float dmg) {
		return ColorForText(string.Format(formatLog_dmg, dmg), color_hit);
	}
	string ColorForHeal(float heal) {
		return ColorForText(string.Format(formatLog_dmg, heal), color_heal);
	}
	string ColorForHPChange(float hpBefore, float hpAfter) {
		return ColorForText(string.Format(formatLog_hpChange, hpBefore, hpAfter), color_hpChange);
	}
	/// <summary>
	/// Empty when either percentage is infinite; when both are approximately equal only one is
	/// shown, as "25%".
	/// </summary>
	string ColorForBoostChange(float ofBase, float ofFull) {
        if(float.IsInfinity(ofBase) || float.IsInfinity(ofFull))
           return string.Empty;
        if(Mathf.Approximately(ofBase, ofFull))
	        return ColorForText(string.Format(formatLog_boostChangeShort, ofBase), color_boostChange);
        else
		    return ColorForText(string.Format(formatLog_boostChange, ofBase, ofFull), color_boostChange);
    }
	string ColorForBoost(EntityBoost boost) {
		return ColorForText(boost.type.ToString(), color_boost);
	}
#endregion

	/// <summary>
	/// Each stored line is followed by an empty line in the returned text.
	/// </summary>
	public string GetLog() {
		StringBuilder sb = new StringBuilder(16000 * 200); // 200 lines
		foreach(string line in LogHistory)
			sb.AppendLine(line).AppendLine();
		return sb.ToString();
	}

	/// <summary>
	/// SimplePreferenceLogger calls this to gate logging for each boost type.
	/// </summary>
	public bool IsBoostEnabled(BoostType boost) {
		return b_logBoosts[(int)boost];
	}
}
