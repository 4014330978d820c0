/*
 * Shop page listing a hero's four skills. Init sets the title from the hero's localized name,
 * looks up each of the hero's four skill names in InitDataManager's skill list, and fills one
 * Skills control set per skill. The fourth skill is shown as the passive, with a localized prefix
 * on its title.
 */
using UnityEngine;

using System.Linq;

using Assets._OutGame;
using Galmetec.ServerEngine.Client;
using Galmetec.ServerEngine.Client.Model;

using Assets._Manager;




namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    using Hero = Assets._OutGame.Hero;
    public class PageHeroStatistics : Page
    {
        public HeroStatisticsSkillControls[] Skills;

        /// <summary>
        /// Looks up the dfControl component on every access instead of caching it.
        /// </summary>
        public dfControl Control { get { return GetComponent<dfControl>(); } }

        private int maxItemSize = 160;
        
        public PageHeroStatistics()
            : base()
        {

        }

        /// <summary>
        /// Skills needs at least four entries, and each skill name must exist in the skill list;
        /// First throws InvalidOperationException when no skill matches.
        /// </summary>
        public void Init(Hero hero)
        {
            this.Title.Text = hero.HeroInitDataValues.LocalizedEntityName + " - "+LanguageManager.GetLocalizedString(LocalizationKey.SKILLS);

            SetSkillData(PersistentSingleton<InitDataManager>.instance.
                Skills.First(a => a.skillName == hero.HeroInitDataValues.skill1), Skills[0]);

            SetSkillData(PersistentSingleton<InitDataManager>.instance.
                Skills.First(a => a.skillName == hero.HeroInitDataValues.skill2), Skills[1]);

            SetSkillData(PersistentSingleton<InitDataManager>.instance.
                Skills.First(a => a.skillName == hero.HeroInitDataValues.skill3), Skills[2]);

            SetPassiveData(PersistentSingleton<InitDataManager>.instance.
                Skills.First(a => a.skillName == hero.HeroInitDataValues.skill4), Skills[3]);
			
        }

        void SetSkillData(SkillData skill, HeroStatisticsSkillControls controls)
        {
            controls.SkillTitle.Text = skill.LocalizedSkillName;
            SetOtherData(skill, controls);
			
        }

        void SetPassiveData(SkillData skill, HeroStatisticsSkillControls controls)
        {
            controls.SkillTitle.Text = LanguageManager.GetLocalizedString(LocalizationKey.PASSIVE)+" - " + skill.LocalizedSkillName;
            SetOtherData(skill, controls);
        }

        /// <summary>
        /// Icon and description are filled the same way for active and passive skills; only the
        /// title differs.
        /// </summary>
        void SetOtherData(SkillData skill, HeroStatisticsSkillControls controls)
        {
            controls.SkillIcon.Texture = skill.Icon;
            controls.SkillDescription.Text = skill.LocalizedDescription;
        }
		
    }
}
