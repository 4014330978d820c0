/*
 * Holds a hero's proficiency type and a per-tier integer list, with static limits that JsonIgnore
 * keeps out of JSON.
 */
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;

[System.Serializable]
public class HeroInitProficiency
{
    public List<int> tierIndexes; //itt mindig 3 elem lesz. Nem 1, nem 2, hanem min 3. melyik tierhez hany poincot l

    [JsonIgnore]
    public List<int> TierIndexes { get { return tierIndexes; } }

    [JsonIgnore]
    public static int ProficiencyMaxCount = 3;

    [JsonIgnore]
    public static int ProficiencyTresholdCount = 3;

    [JsonIgnore]
    public static int PointsMaxCount = 10;

    public HeroInitProficiency()
    {
        // The length follows ProficiencyMaxCount at construction: the default 3 gives [0, 0, 0],
        // and changing the static later does not resize existing lists.
        tierIndexes = new List<int>();
        for (int index = 0; index < ProficiencyMaxCount; index++)
        {
            tierIndexes.Add(0);
        }
    }

    public ProficiencyType HeroProficiencyType;
}
