/*
 * Collects skill data that matches a search text into foundSkills. FindSkill first looks the text
 * up as a skill name. Failing that, for text of four or more characters, it adds every skill whose
 * name contains the text. For each hero whose name contains the text, it also searches each of
 * that hero's skills and stance skills by name. UpdateSkillInfoFor adds a skill only when no
 * listed entry has the same name.
 */
using System;

using System.Collections.Generic;

using System.Linq;


using UnityEngine;

public class SkillInitDataFinder : MonoBehaviour
{
    #region Fields

    [HideInInspector]
    public InitDataManager initDataMnager;

    public List<SkillData> foundSkills;

    /// <summary>
    /// Heroes whose skills are being searched right now. This stops the FindSkill and
    /// UpdateSkillsForHero recursion from reentering the same hero.
    /// </summary>
    private readonly HashSet<HeroInitValues> heroesInProgress = new HashSet<HeroInitValues>();

    #endregion Fields

#region Methods

    void Awake()
    {
        foundSkills = new List<SkillData>();
    }

    public void FindSkill(string skillOrHeroName)
    {

        if(string.IsNullOrEmpty(skillOrHeroName))
        {
            return;
        }

        if (initDataMnager == null)
        {
            initDataMnager = InitDataManager.instance;
        }

        if(initDataMnager == null)
        {
            return;
        }

        SkillData skill = initDataMnager.GetSkillByName(skillOrHeroName);

        if (skill == null)
        {
            // Shorter text that matches no skill name returns with nothing added; for example, a
            // three-letter fragment adds nothing.
            if(skillOrHeroName.Length >= 4)
            {
                UpdateSkill(skillOrHeroName);

                foreach (HeroInitValues hero in initDataMnager.Heroes)
                {
                    if(hero.entityName.Contains(skillOrHeroName))
                    {
                        UpdateSkillsForHero(hero);
                    }
                }
            }

            return;
        }
        
        UpdateSkillInfoFor(skill);
    }

    private void UpdateSkillsForHero(HeroInitValues hero)
    {
        // HashSet.Add returns false for a hero already in progress, which ends the recursion
        // there.
        if (!heroesInProgress.Add(hero))
        {
            return;
        }

        FindSkill(hero.skill1);
        FindSkill(hero.skill2);
        FindSkill(hero.skill3);
        FindSkill(hero.skill4);

        if(hero.skillStances1 != null)
        foreach (string skillName in hero.skillStances1)
        {
            FindSkill(skillName);
        }

        if (hero.skillStances2 != null)
        foreach (string skillName in hero.skillStances2)
        {
            FindSkill(skillName);
        }

        if (hero.skillStances3 != null)
        foreach (string skillName in hero.skillStances3)
        {
            FindSkill(skillName);
        }

        if (hero.skillStances4 != null)
        foreach (string skillName in hero.skillStances4)
        {
            FindSkill(skillName);
        }

        // The hero is removed again afterwards, so a later search can visit it once more.
        heroesInProgress.Remove(hero);
    }

    private void UpdateSkill(string skillName)
    {
        foreach (SkillData skill in initDataMnager.Skills)
        {
            if (skill.skillName.Contains(skillName))
            {
                UpdateSkillInfoFor(skill);
            }
        }
    }

    private void UpdateSkillInfoFor(SkillData skill)
    {
        foreach (var item in foundSkills)
        {
            // Null entries are passed over and never count as a match.
            if (item == null)
            {

            }
            else if (item.skillName == skill.skillName)
            {
                return;
            }
        }

        foundSkills.Add(skill);
    }
#endregion Methods
}
