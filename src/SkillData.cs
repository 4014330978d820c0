using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets;
using Assets._Common;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Class to hold skill value.
/// </summary>
[Serializable]
public class SkillData
{
    /// <summary>
    /// Dictionary key in SkillManager, so a repeated name makes the later entry replace the earlier
    /// one.
    /// </summary>
    public string skillName;            //unique skill name

    public string skillDataPackage;     //package to load

    ///<summary>
    /// Gets or sets the name of the localized skill.
    /// </summary>
    /// <value>
    /// The name of the localized skill.
    /// </value>
    [JsonIgnore]
    private string _localizedSkillName;
    [JsonIgnore]
    public string LocalizedSkillName
    {
        get
        {
            // Falls back to the raw skill name while no localized name has been set or it is
            // empty.
            return _localizedSkillName.IsEmptyOrNull() ? skillName : _localizedSkillName;
        }
        set
        {
            _localizedSkillName = value;
        }
    }


    public SkillType type;
    public EntitySkillEffect targetEffect;
    public EntitySkillEffect casterEffect;
    public BehaviourAfterCast behaviourAfterCast;
    public bool startsFromEndOfRange;
    public int additionalBullets;
    public float castTime = 1; //Cast time of skill.
    public float coolDown;
    public float manaCost;
    public float range;
    public float explosionRange;
    public float secondaryRange;

		public string description = "No description";  //Long description.

		/// <summary>
		/// Format: [description]
		///         [split]
		///         [lobby description]
		/// </summary>
		public string lobbyDescription = "No description"; //Short description visible in hero's description.

		/// <summary>
		/// Gets or sets the localized description.
		/// </summary>
		/// <value>
		/// The localized description.
		/// </value>
		[JsonIgnore]
		private string _localizedDescription;
		[JsonIgnore]
		public string LocalizedDescription
		{
			// Falls back to the authored description while no localized text has been set or it is
			// empty.
			get { return _localizedDescription.IsEmptyOrNull() ? description : _localizedDescription; }
			set { _localizedDescription = value; }
		}

    [JsonIgnore]
    public Texture2D Icon
    {
        get
        {
            return TextureManager.instance.GetTexture(skillDataPackage);
        }
    }
    public bool includeInLocalization;
    public bool canBeCastedInRun;
    public float workTime;   //Time during which character has to stay still while casting, otherwise cast breaks.
    public string spawnUnit;    //name of a unit which will be spawned after cast
    public string passiveSkill; //Script name of a passive skill which will be put on caster

    [JsonIgnore]
    private int maxLevel = 0;
    [JsonIgnore]
    public int MaxLevel
    {
        get
        {
            // Zero means not computed yet, so the hero lookup runs once and the result is cached
            // for the object's lifetime.
            if (maxLevel == 0)
            {
                // First hero listing this skill in any of its four slots decides the level cap;
                // later heroes sharing the skill are ignored.
                var hero = PersistentSingleton<InitDataManager>.instance.Heroes.FirstOrDefault(s => s.skill1 == skillName || s.skill2 == skillName || s.skill3 == skillName || s.skill4 == skillName);
                if (hero == null)
                {
                    // A skill that no hero owns, such as an item skill, has a single level.
                    maxLevel = 1;
                }
                else
                {
                    // Slot three is capped at 2 levels unless the hero does not use an ultimate;
                    // every other slot gets 4.
                    maxLevel = hero.notUsingUltimateSkill ? 4 : (skillName == hero.skill3 ? 2 : 4);
                }
            }
            return maxLevel;
        }
    }


    /// <summary>
    /// C# script defining the skill itself.
    /// </summary>
    [Multiline]
    public string scriptableSkill;


    public List<ScriptableSkillStatistic> ScriptableSkillStats;
    public SkillCustomizationData[] customization;
    public float abilityScale;

    [Serializable]
    public class AfterLevelUpgrade
    {
        public float coolDown;
        public float manaCost;
        public float range;
        public float explosionRange;
        public int additionalBullets;
        public float workTime;
    }
    public AfterLevelUpgrade afterLevelUpgrade;

    public AbilitySkillEffect[] enemyAbilityEffect;     //Linked to engineer's ability, this one is used vs enemies.
    public AbilitySkillEffect[] allyAbilityEffect;      //Linked to engineer's ability, this one is used vs allies.


    /// <summary>
    /// List of all transforms used in this skill. Transforms have to be in the same order on all clients.
    /// Index on that list has to be send in RPCs in each transform's node (xTransform) or field (xTransformIndex);
    /// </summary>
    public Transform[] usedMorphs;

    /// <summary>
    /// List of all transforms used in this skill. Transforms have to be in the same order on all clients.
    /// Index on that list has to be send in RPCs in each transform's node (xTransform) or field (xTransformIndex);
    /// </summary>
    public Transform[] usedFXs;

    /// <summary>
    /// List of all spawns used in this skill. Spawns have to be in the same order on all clients.
    /// </summary>
    public string[] usedSpawns;

#region String building

    /// <summary>
    /// Produces markup only for the lobby display type; any other type returns an empty string.
    /// </summary>
    public string ToString(OutGameDisplayType displayType, List<int> customizationValues = null, Color32? defaultColor = null)
    {
      
        // Only RGB goes into the hex colour, so the alpha of the given colour is ignored.
        var color = defaultColor.HasValue ? defaultColor.Value : (Color32)Color.white;
        var sb = new StringBuilder();

        if (displayType == OutGameDisplayType.Lobby)
        {
            sb.Append("<p><span style=\"color:#");
            sb.Append(color.r.ToString("X2"));
            sb.Append(color.g.ToString("X2"));
            sb.Append(color.b.ToString("X2"));
            sb.Append("\">");

            if (!LocalizedDescription.IsEmptyOrNull())
            {
                // Only the text before the first "[split]" marker is shown; with no marker the
                // whole description is used.
                sb.Append(LocalizedDescription.Split(new[] { "[split]" }, StringSplitOptions.None)[0]);
            }
            
            sb.Append("\n<br/>\n");
            if (ScriptableSkillStats != null)
            {
                foreach (var stat in ScriptableSkillStats)
                {
                    sb.Append(stat.ToString(displayType, this, customizationValues, defaultColor));
                }
            }
            sb.Append("</span></p>");
        }

        return sb.ToString();
    }

    /// <summary>
    /// In-match tooltip variant: cooldown rows are left out and stats are evaluated against the
    /// given interpretation data.
    /// </summary>
    public string ToString(OutGameDisplayType displayType, AbilityCalculator.InterpretationData data, Color32? defaultColor = null, List<int> customizationValues = null)
    {
        var color = defaultColor.HasValue ? defaultColor.Value : (Color32)Color.white;
        var sb = new StringBuilder();

        sb.Append("<p><span style=\"color:#");
        sb.Append(color.r.ToString("X2"));
        sb.Append(color.g.ToString("X2"));
        sb.Append(color.b.ToString("X2"));
        sb.Append("\">");
        // No empty check here, unlike the lobby variant; LocalizedDescription falls back to
        // description, whose default is "No description".
        sb.Append(LocalizedDescription.Split(new[] { "[split]" }, StringSplitOptions.None)[0]);
        sb.Append("\n<br/>\n");

        if (ScriptableSkillStats != null)
        {
            foreach (var stat in ScriptableSkillStats)
            {
                if (stat.Type != SkillDescriptionStatisticType.Cooldown)
                {
                    sb.Append(stat.ToString(displayType, this, customizationValues, defaultColor, data));
                }
            }
        }

        sb.Append("</span></p>");
        
        return sb.ToString();
    }

    /// <summary>
    /// Bombs and potions get only stat rows with no description header, yet the closing tags are
    /// still appended.
    /// </summary>
    public string ToString(OutGameDisplayType displayType, EquipmentItemType itemType)
    {
      
        var color = (Color32)Color.white;
        var sb = new StringBuilder();

        if (itemType != EquipmentItemType.Bomb && itemType != EquipmentItemType.Potion)
        {
            sb.Append("<p><span style=\"color:#");
            sb.Append(color.r.ToString("X2"));
            sb.Append(color.g.ToString("X2"));
            sb.Append(color.b.ToString("X2"));
            sb.Append("\">");
            sb.Append(LocalizedDescription.Split(new[] { "[split]" }, StringSplitOptions.None)[0]);
            sb.Append("\n<br/>\n");
        }

        if (ScriptableSkillStats != null)
        {
            foreach (var stat in ScriptableSkillStats)
            {
                sb.Append(stat.ToString(displayType, this));
            }
        }

        sb.Append("</span></p>");

        return sb.ToString();
    }

    /// <summary>
    /// Returns the first stat of the given type, or null when there is none.
    /// </summary>
    public ScriptableSkillStatistic FindScriptableStatistic(SkillDescriptionStatisticType type)
    {
        // Expects ScriptableSkillStats to be non-null, unlike the ToString overloads, which check
        // it.
        foreach (var stat in ScriptableSkillStats)
        {
            if (stat.Type == type)
            {
                return stat;
            }
        }
        return null;
    }

    #endregion
}
