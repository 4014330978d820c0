/*
 * Serializable holder that groups the label, icon and rich-text description controls used to show
 * one skill.
 */
using System;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    [Serializable]
    public class HeroStatisticsSkillControls
    {
        public dfLabel SkillTitle;
        public dfTextureSprite SkillIcon;
        public dfRichTextLabel SkillDescription;
    }
}
