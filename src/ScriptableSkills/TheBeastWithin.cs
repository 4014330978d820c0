/*
 * Turns the hero into a wolf form and applies a set of stat boosts with very long durations. It
 * reverses all of this when the hero leaves stance 1. Initialize reads six command strings in
 * fixed order: the morph name, then the attack, move speed, attack speed, range and vampirism
 * formulas. It also subscribes to stance changes. Activate morphs the hero, applies the boosts and
 * sets the wolf stance. The handler removes the same boost list and disables the skill.
 */
using System.Collections.Generic;
using Assets._Common;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace ScriptableSkills
{
    public class TheBeastWithin : ScriptableSkill
    {
        private string wolfMorph;
        private string damageBoost;
        private string mSpeedBoost;
        private string aSpeedBoost;
        private string rangeBoost;
        private string vampBoost;


        /// <summary>
        /// Filled in AddBoosts; OnStanceChange removes exactly these objects, so the list must not
        /// be replaced between the two.
        /// </summary>
        private List<EntityBoost> boosts;

        private EntityBoost movementSpeedBoost;


        public TheBeastWithin()
        {
        }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            wolfMorph = commands[0];
            damageBoost = commands[1];
            mSpeedBoost = commands[2];
            aSpeedBoost = commands[3];
            rangeBoost = commands[4];
            vampBoost = commands[5];
            // The amount is fixed from the hero's move speed at Initialize time: 3.2 minus that
            // speed. With a speed of 3, the boost value is 0.2.
            movementSpeedBoost = new EntityBoost(3.2f - hero.MoveSpeed, true, BoostType.MSpeed, 4f,
                (IAttackerControllable)hero, skillParent, string.Empty);
            ((Hero)hero.LocalEntity).onStanceChange += OnStanceChange;
        }

        public override bool Activate()
        {
            // The morph and the boosts use 10000 as their duration, so in practice only the stance
            // change ends them.
            hero.Morph(EffectManager.GetMorphPrefab(wolfMorph),10000f);
            AddBoosts();
            // The stance is set after the boosts are applied, so the stance-change handler sees
            // them already in the list.
            hero.Stance = (int) HeroStancesNum.WOLF;
            return true;
        }

        private void AddBoosts()
        {
            // Each activation evaluates the formulas again and builds a new list, so current stat
            // values are used.
            boosts = new List<EntityBoost>
                           {
                               new EntityBoost(CalcStr(damageBoost), true, BoostType.Attack, 10000f,
                                           (IAttackerControllable)hero, skillParent, string.Empty),
							  new EntityBoost(CalcStr(mSpeedBoost), true, BoostType.MSpeed, 10000f, 
                                           (IAttackerControllable)hero, skillParent, string.Empty),
							  new EntityBoost(CalcStr(aSpeedBoost), true, BoostType.ASpeed, 10000f, 
                                           (IAttackerControllable)hero, skillParent, string.Empty),
							  new EntityBoost(CalcStr(rangeBoost), true, BoostType.AttackRange, 10000f, 
                                           (IAttackerControllable)hero, skillParent, string.Empty),
							  new EntityBoost(CalcStr(vampBoost), true, BoostType.Vampirism, 10000f, 
                                           (IAttackerControllable)hero, skillParent, string.Empty),
                               movementSpeedBoost,
                           };

            hero.Controller.HandleEntityBoosts(boosts);
        }

        private void OnStanceChange(IHeroControllable sender, int before, int after)
        {

            // The null check skips stance changes that happen before the first activation.
            if (before == 1 && boosts != null)
            {
                foreach (var boost in boosts)
                {
                    hero.Controller.HandleRemoveEntityBoost(boost);
                }
                hero.UnMorph();
                // After leaving the form, the skill can no longer be activated from here.
                skillParent.IsActivable = false;
            }
        }
    }
}
