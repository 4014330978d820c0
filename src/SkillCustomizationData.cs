using System;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// One of a skill's customizable values, as the init data describes it. A player's choice moves
/// the skill's value by whole steps of value around the base; see Skill.GetCustomizationValue.
/// </summary>
[Serializable]
public class SkillCustomizationData
{
    public float value;
    /// <summary>
    /// Localization key of the text shown beside the choice.
    /// </summary>
    public string description;
    public string unit;
    public bool isPercentage;
    public bool baseValueIsPercentage;
    public bool showNegatedValue;
    /// <summary>
    /// Scales the steps shown in the lobby; 0 or less shows them unscaled.
    /// </summary>
    public float lobbyDisplayMultiplier;

    [JsonIgnore]
    public string LocalizedDescription { get; set; }
}
