/*
 * Builds a name-to-type registry of ScriptableSkill subclasses the first time
 * CreateScriptableSkill runs, then turns a script string such as "Name(a,b,c)" into a new instance
 * of the matching class and hands it the comma-split arguments and its owning Skill. The skill
 * classes that follow keep those arguments as formula strings and evaluate them with CalcStr when
 * they activate. They react through overridden hooks (Activate, OnBulletSpawn, OnBulletHit,
 * OnEnableSkill) or hero controller events. Delayed or repeating work goes through
 * skillParent.RunFunAfterTime, so values a later callback needs (targets, computed damage, boosts)
 * are kept in instance fields between the scheduling call and the callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Manager;
using QTree;

namespace ScriptableSkills
{
    public class ScriptableSkillManager
    {
        /// <summary>
        /// Stays null until Init runs, and Inited tests exactly that. Keys are matched by the
        /// default case-sensitive string comparison against the text before '(' in a script.
        /// </summary>
        static Dictionary<string, Type> scriptableSkillClasses;

        public static bool Inited
        {
            get { return !object.ReferenceEquals(scriptableSkillClasses, null); }
        }

        /// <summary>
        /// The dictionary must be assigned before the three registration methods run, because each
        /// of them adds straight into it.
        /// </summary>
        static void Init()
        {
            scriptableSkillClasses = new Dictionary<string, Type>();

			// All three groups share one dictionary, so a name must be unique across heroes, items
			// and monsters; Dictionary.Add throws ArgumentException on a repeated key.
			InitHeroSkills();
			InitItemSkills();
			InitMonsterSkills();
        }

		static void InitHeroSkills()
		{          
            // Lookups use only the key string, so each key must match the script text character
            // for character, including unusual spellings such as "TowerOfMaddnessWave" or
            // "Possesion".
            scriptableSkillClasses.Add("Leadership", typeof (Leadership));

            scriptableSkillClasses.Add("BringItOn", typeof(BringItOn));
            scriptableSkillClasses.Add("TakeThatDown", typeof(TakeThatDown));
            scriptableSkillClasses.Add("StandFirmPassive", typeof(StandFirmPassive));
            scriptableSkillClasses.Add("StandFirm", typeof(StandFirm));
            scriptableSkillClasses.Add("CleavingThrow", typeof(CleavingThrow));
            scriptableSkillClasses.Add("Charge", typeof(Charge));

            scriptableSkillClasses.Add("DaggerOfThorns", typeof(DaggerOfThorns));
            scriptableSkillClasses.Add("PathOfThorns", typeof(PathOfThorns));
            scriptableSkillClasses.Add("PathOfThornsBind", typeof(PathOfThornsBind));
            scriptableSkillClasses.Add("ImpalingArrow", typeof(ImpalingArrow));
            scriptableSkillClasses.Add("HotAndColdTemper", typeof(HotAndColdTemper));
            scriptableSkillClasses.Add("PillarOfFire", typeof(PillarOfFire));
            scriptableSkillClasses.Add("RainOfFrost", typeof(RainOfFrost));
            scriptableSkillClasses.Add("BlazingTrail", typeof(BlazingTrail));
            scriptableSkillClasses.Add("ColdMist", typeof(ColdMist));
            scriptableSkillClasses.Add("ClashOfElements", typeof(ClashOfElements));

            scriptableSkillClasses.Add("FrostfireFlare", typeof(FrostfireFlare));
            scriptableSkillClasses.Add("FrostfireBlast", typeof(FrostfireBlast));
            scriptableSkillClasses.Add("FrostfireApocalypse", typeof(FrostfireApocalypse));
            scriptableSkillClasses.Add("UnstableMagicSpawn", typeof(UnstableMagicSpawn));
            scriptableSkillClasses.Add("UnstableMagicPassive", typeof(UnstableMagicPassive));
            scriptableSkillClasses.Add("InfusedChains", typeof(InfusedChains));
            scriptableSkillClasses.Add("WeakestLink", typeof(WeakestLink));
            scriptableSkillClasses.Add("TowerOfMadness", typeof(TowerOfMadness));
            scriptableSkillClasses.Add("TowerOfMaddnessWave", typeof(TowerOfMaddnessWave));
            scriptableSkillClasses.Add("ChainLighting", typeof(ChainLighting));
            scriptableSkillClasses.Add("EyeOfTheStorm", typeof(EyeOfTheStorm));
            scriptableSkillClasses.Add("ProtectiveDome", typeof(ProtectiveDome));

            scriptableSkillClasses.Add("SurgicalPrecisionPassive", typeof(SurgicalPrecisionPassive));
            scriptableSkillClasses.Add("SilencingDagger", typeof(SilencingDagger));
            scriptableSkillClasses.Add("AimForTheLegs", typeof(AimForTheLegs));
            scriptableSkillClasses.Add("DeadlyDash", typeof(DeadlyDash));
            scriptableSkillClasses.Add("BargeAndCharge", typeof(BargeAndCharge));
            scriptableSkillClasses.Add("SpinningStrike", typeof(SpinningStrike));
            scriptableSkillClasses.Add("StopSpinningStrike", typeof(StopSpinningStrike));
            scriptableSkillClasses.Add("WorthIt", typeof(WorthIt));
            scriptableSkillClasses.Add("Counterstrike", typeof(Counterstrike));
            scriptableSkillClasses.Add("ByTheSwordAndFire", typeof(ByTheSwordAndFire));
            scriptableSkillClasses.Add("DragonSoul", typeof(DragonSoul));

            scriptableSkillClasses.Add("Quen", typeof(Quen));
			scriptableSkillClasses.Add("Aard", typeof(Aard));
			scriptableSkillClasses.Add("Garotte", typeof(Garotte));
			scriptableSkillClasses.Add("Charm", typeof(Charm));
			scriptableSkillClasses.Add("LifeForceLeech", typeof(LifeForceLeech));
			scriptableSkillClasses.Add("OrgyOfSuffering", typeof(OrgyOfSuffering));
			scriptableSkillClasses.Add("StopOrgy", typeof(StopOrgy));
			scriptableSkillClasses.Add("StopLifeLeech", typeof(StopLifeLeech));

            scriptableSkillClasses.Add("StoneToss", typeof (StoneToss));
            scriptableSkillClasses.Add("Earthquake", typeof (Earthquake));
            scriptableSkillClasses.Add("Rupture", typeof (Rupture));
            scriptableSkillClasses.Add("SummonGargoyles", typeof (SummonGargoyles));
            scriptableSkillClasses.Add("StoneSpire", typeof (StoneSpire));
            scriptableSkillClasses.Add("Contradiction", typeof(Contradiction));

            scriptableSkillClasses.Add("LivingRoots", typeof (LivingRoots));
            scriptableSkillClasses.Add("FeralJump", typeof (FeralJump));
            scriptableSkillClasses.Add("FeralBash", typeof (FeralBash));
            scriptableSkillClasses.Add("SummonThunderstorm", typeof (SummonThunderstorm));
            scriptableSkillClasses.Add("FeralSwipe", typeof (FeralSwipe));
            scriptableSkillClasses.Add("FeralRoar", typeof (FeralRoar));
            scriptableSkillClasses.Add("Shapeshift", typeof (Shapeshift));
            scriptableSkillClasses.Add("Disperse", typeof (Disperse));

            scriptableSkillClasses.Add("TheBreach", typeof (TheBreach));
            scriptableSkillClasses.Add("TheFissure", typeof (TheFissure));
            scriptableSkillClasses.Add("ThePuzzle", typeof (ThePuzzle));

            scriptableSkillClasses.Add("Bloodlust", typeof (Bloodlust));
            scriptableSkillClasses.Add("TiringThePrey", typeof (TiringThePrey));
            scriptableSkillClasses.Add("AnimalInstinct", typeof (AnimalInstinct));
            scriptableSkillClasses.Add("TheBeastWithin", typeof (TheBeastWithin));

            scriptableSkillClasses.Add("Possesion", typeof (Possesion));
            scriptableSkillClasses.Add("BansheeScream", typeof (BansheeScream));
            scriptableSkillClasses.Add("PathToTheOtherWorld", typeof (PathToTheOtherWorld));

            scriptableSkillClasses.Add("DrivenByHatred", typeof (DrivenByHatred));
            scriptableSkillClasses.Add("SquirrelMark", typeof (SquirrelMark));
            scriptableSkillClasses.Add("Vendetta", typeof (Vendetta));

            scriptableSkillClasses.Add("SwordThrow", typeof (SwordThrow));
            scriptableSkillClasses.Add("RaiseYourSwords", typeof (RaiseYourSwords));
            scriptableSkillClasses.Add("TakeNoPrisoners", typeof (TakeNoPrisoners));

            scriptableSkillClasses.Add("ReflectionInIce", typeof (ReflectionInIce));
            scriptableSkillClasses.Add("MirrorsEdge", typeof (MirrorsEdge));
            scriptableSkillClasses.Add("Hailstorm", typeof (Hailstorm));

            scriptableSkillClasses.Add("WayOfSword", typeof (WayOfSword));
            scriptableSkillClasses.Add("WayOfSigns", typeof (WayOfSigns));
            scriptableSkillClasses.Add("WayOfAlchemy", typeof (WayOfAlchemy));

            scriptableSkillClasses.Add("EntityShift", typeof (EntityShift));
            scriptableSkillClasses.Add("AfterImage", typeof (AfterImage));
            scriptableSkillClasses.Add("WorldBreak", typeof (WorldBreak));
            scriptableSkillClasses.Add("Omni", typeof (Omni));
            scriptableSkillClasses.Add("Slash", typeof(Slash));

            scriptableSkillClasses.Add("FlightOfRavenLord", typeof (FlightOfRavenLord));
            scriptableSkillClasses.Add("WeddingRing", typeof(WeddingRing));
            scriptableSkillClasses.Add("GoldenCage", typeof(GoldenCage));

            scriptableSkillClasses.Add("RecklessCharge", typeof (RecklessCharge));
            scriptableSkillClasses.Add("IntimidatingRoar", typeof (IntimidatingRoar));
            scriptableSkillClasses.Add("BearForm", typeof (BearForm));

            scriptableSkillClasses.Add("LeadingCavalry", typeof(LeadingCavalry));
            scriptableSkillClasses.Add("DefenceIsOffence", typeof(DefenceIsOffence));
            scriptableSkillClasses.Add("WildHunt", typeof(WildHunt));
		}

		static void InitItemSkills()
		{
			// Item-driven scripts share the same registry and must stay distinct from every hero
			// and monster key.
			scriptableSkillClasses.Add("SunMoonRuneSynergy", typeof(SunMoonRuneSynergy));
			scriptableSkillClasses.Add("SunRubyRuneSynergy", typeof(SunRubyRuneSynergy));
			scriptableSkillClasses.Add("SunSapphireRuneSynergy", typeof(SunSapphireRuneSynergy));
			scriptableSkillClasses.Add("SunAmberRuneSynergy", typeof(SunAmberRuneSynergy));
			scriptableSkillClasses.Add("EarthAmberRuneSynergy", typeof(EarthAmberRuneSynergy));
			scriptableSkillClasses.Add("MoonRubyRuneSynergy", typeof(MoonRubyRuneSynergy));
			scriptableSkillClasses.Add("MoonSapphireRuneSynergy", typeof(MoonSapphireRuneSynergy));
			scriptableSkillClasses.Add("MoonAmberRuneSynergy", typeof(MoonAmberRuneSynergy));
			scriptableSkillClasses.Add("TalismanDoubleRedSynergy", typeof(TalismanDoubleRedSynergy));
			scriptableSkillClasses.Add("TalismanRedYellowSynergy", typeof(TalismanRedYellowSynergy));

			scriptableSkillClasses.Add("Bread", typeof(Bread));
			scriptableSkillClasses.Add("Water", typeof(Water));
			// Kayran unique
			scriptableSkillClasses.Add("Conflagration", typeof(Conflagration));
			// Vontar unique
			scriptableSkillClasses.Add("FlareSkill", typeof(FlareSkill));
			// Hellbringer unique
			scriptableSkillClasses.Add("ManaBurn", typeof(ManaBurn));
			// Darklord unique
			scriptableSkillClasses.Add("ManaBurnPercent", typeof(ManaBurnPercent));
			// Lady of Abyss unique
			scriptableSkillClasses.Add("KayranLure", typeof(KayranLure));
			//increase ad when equired.
			scriptableSkillClasses.Add("ItemAdPercIncrease", typeof(ItemAdPercIncrease));
			//increase sp when equired.
			scriptableSkillClasses.Add("ItemSpPercIncrease", typeof(ItemSpPercIncrease));

			scriptableSkillClasses.Add("GrapeshotTier3", typeof(GrapeshotTier3));
			scriptableSkillClasses.Add("SwallowTier3", typeof(SwallowTier3));

			scriptableSkillClasses.Add("DefenseItem0Tier1Skill", typeof(DefenseItem0Tier1Skill));
			scriptableSkillClasses.Add("DefenseItem1Tier1Skill", typeof(DefenseItem1Tier1Skill));
			scriptableSkillClasses.Add("ThornsSkill", typeof(ThornsSkill));
			scriptableSkillClasses.Add("ShroudOfLightning", typeof(ShroudOfLightning));
			scriptableSkillClasses.Add("DefenseItem2Tier2Skill", typeof(DefenseItem2Tier2Skill));

			scriptableSkillClasses.Add("DamageItem0Tier1Skill", typeof(DamageItem0Tier1Skill));
			scriptableSkillClasses.Add("DamageItem1Tier1Skill", typeof(DamageItem1Tier1Skill));
			scriptableSkillClasses.Add("DamageItem0Tier2Skill", typeof(DamageItem0Tier2Skill));
			scriptableSkillClasses.Add("DamageItem1Tier2Skill", typeof(DamageItem1Tier2Skill));

			scriptableSkillClasses.Add("MagicItem0Tier1Skill", typeof(MagicItem0Tier1Skill));
			scriptableSkillClasses.Add("MagicItem1Tier1Skill", typeof(MagicItem1Tier1Skill));
			scriptableSkillClasses.Add("MagicItem0Tier2Skill", typeof(MagicItem0Tier2Skill));
			scriptableSkillClasses.Add("MagicItem1Tier2Skill", typeof(MagicItem1Tier2Skill));

			scriptableSkillClasses.Add("Grapeshot", typeof(Grapeshot));
			scriptableSkillClasses.Add("ZerrikanianSun", typeof(ZerrikanianSun));
			scriptableSkillClasses.Add("DancingStar", typeof(DancingStar));
			scriptableSkillClasses.Add("Stenchbulb", typeof(Stenchbulb));

			scriptableSkillClasses.Add("GreenHealingPotion", typeof(GreenHealingPotion));
			scriptableSkillClasses.Add("GreenRefreshingPotion", typeof(GreenRefreshingPotion));

			// tobacco items
			scriptableSkillClasses.Add("BlackthornNCoffe", typeof(BlackthornNCoffe));
			scriptableSkillClasses.Add("DualColorTabbaco", typeof(DualColorTabbaco));
		}

		/// <summary>
		/// Monster and map-object scripts are registered last; a key that repeats one from the
		/// earlier groups would throw here.
		/// </summary>
		static void InitMonsterSkills()
		{
		    scriptableSkillClasses.Add("KayranAOE", typeof(KayranAOE));
		    scriptableSkillClasses.Add("LeverGateActivatorSkill", typeof(LeverGateActivatorSkill));
		    scriptableSkillClasses.Add("SlowingWater", typeof(SlowingWater));
		    scriptableSkillClasses.Add("CampFire", typeof(CampFire));
		    scriptableSkillClasses.Add("CaptureTower", typeof(CaptureTower));
		    scriptableSkillClasses.Add("RebuildBalist", typeof(RebuildBalist));
		    scriptableSkillClasses.Add("AntyCaptureTower", typeof(AntyCaptureTower));

		    scriptableSkillClasses.Add("BearBonus", typeof(BearBonus));
		    scriptableSkillClasses.Add("CatBonus", typeof(CatBonus));
		    scriptableSkillClasses.Add("ViperBonus", typeof(ViperBonus));
		    scriptableSkillClasses.Add("WolfBonus", typeof(WolfBonus));
		    scriptableSkillClasses.Add("BerserkBonus", typeof(BerserkBonus));
		    scriptableSkillClasses.Add("PowerSurgeBonus", typeof(PowerSurgeBonus));
		    scriptableSkillClasses.Add("UnbreakableBonus", typeof(UnbreakableBonus));

		    scriptableSkillClasses.Add("PeaceHeal", typeof(PeaceHeal));
		}
        /// <summary>
        /// Example: "BringItOn(10,20,3,\n5)" becomes "BringItOn(10,20,3, 5)", splits into
        /// "BringItOn" and "10,20,3, 5)", loses everything from the last ')' and yields the
        /// commands ["10","20","3"," 5"]. Spaces left by replaced newlines are not trimmed from the
        /// arguments.
        /// </summary>
        public static ScriptableSkill CreateScriptableSkill(string script, Skill skill)
        {
            if (!Inited)
            {
                Init();
            }

            // Newlines become spaces so a script written over several lines still parses, but the
            // space stays inside whichever argument followed the line break.
            script = script.Replace('\n', ' ');
            // The limit of 2 splits only at the first '(' so inner parentheses stay in the
            // argument text. Later splitting on ',' does not track parentheses, so a comma inside
            // a nested call still starts a new argument.
            string[] scriptSplit = script.Split(new char[] { '(' }, 2);

            Type skillType = null;
            // A name with leading spaces or any other difference in characters fails here and
            // throws before any instance is created.
            if (!scriptableSkillClasses.TryGetValue(scriptSplit[0], out skillType))
            {
                throw new Exception("Unable to find skill script like: " + scriptSplit[0]);
            }
            try
            {
                // Activator.CreateInstance needs a public parameterless constructor, which the
                // classes below declare. The cast throws if the registered type does not derive
                // from ScriptableSkill.
                ScriptableSkill newSkill = (ScriptableSkill)Activator.CreateInstance(skillType);
                // A script with no '(' leaves scriptSplit with one element and a missing ')' makes
                // LastIndexOf return -1 so Remove throws. Both failures land in the catch below,
                // along with anything thrown by Initialize.
                newSkill.Initialize(scriptSplit[1].Remove(scriptSplit[1].LastIndexOf(')')).Split(new char[] { ',' }), skill);
                return newSkill;
            }
            catch (Exception e)
            {
                // The rethrown message holds the script after newline replacement followed by the
                // inner exception's text, but the inner exception is not attached as
                // InnerException.
                throw new Exception("Unable to parse or init script command: " + script + '\n' + e);
            }
        }

        /// <summary>
        /// Uses the same argument parsing as CreateScriptableSkill without looking up or creating a
        /// class. There is no try here, so malformed scripts surface as the raw
        /// IndexOutOfRangeException or ArgumentOutOfRangeException.
        /// </summary>
        public static string[] TakeCommandsScriptSkillString(string script)
        {
            script = script.Replace('\n', ' ');
            string[] scriptSplit = script.Split(new char[] {'('}, 2);
            return scriptSplit[1].Remove(scriptSplit[1].LastIndexOf(')')).Split(new char[] {','});
        }
    }

	/// <summary>
	/// Mana comes back three ways: a timed tick, a throttled bonus when the hero is hit, and a
	/// bonus when a hero is killed. Lowering LostMana is the same counter StandFirmPassive raises
	/// to spend mana.
	/// </summary>
	public class Leadership : ScriptableSkill
	{
		/// <summary>
		/// Starts at 0, so the first hit more than half a second into the game already qualifies
		/// for the bonus.
		/// </summary>
		private float lastHitGainTime = 0;

		public Leadership()
		{
		}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);

			// Both handlers are attached once per Initialize, so every created instance adds its
			// own pair of subscriptions.
			hero.Controller.onHandleHit += new Assets._Controller.OnHandleHit(OnHandleHit);
			hero.Controller.onHandleKill += new Assets._Controller.OnHandleKill(OnHandleKill);
		}

		/// <summary>
		/// Each call starts a separate UpdateLeadership chain because that method always
		/// reschedules itself. Enabling twice therefore doubles the tick rate.
		/// </summary>
		public override void OnEnableSkill(Skill skill)
		{
			UpdateLeadership();
		}

		//on hit give mana if not for has hit gain in some sec
		private void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill)
		{
			// Allows at most one grant per 0.5 seconds. Example: hits at 10.0 and 10.3 grant once,
			// because 10.0 + 0.5 is not below 10.3; a hit at 10.6 grants again.
			if (lastHitGainTime + 0.5f < Time.time)
			{
				lastHitGainTime = Time.time;
				hero.LostMana -= 5;
			}
		}

		private void OnHandleKill(IEntityControllable victim, KillState state)
		{
			// Calls with the OnlyDeathCheck state return before any grant. Only the other states
			// reach the hero check that gives 25 mana.
			if (state == KillState.OnlyDeathCheck)
			{
				return;
			}
			if (victim.EntityType == EType.Hero)
			{
				hero.LostMana -= 25;
			}
		}

		// give mana to hero
		private void UpdateLeadership()
		{
			// Grants 3 mana per second only while the hero is not Dead.
			if (hero.State != EntityState.Dead)
			{
				hero.LostMana -= 3;
			}

			// The reschedule sits outside the Dead check, so the loop keeps running through death
			// and resumes granting after the hero is no longer Dead.
			skillParent.RunFunAfterTime(UpdateLeadership, 1);
		}
	}

	public class BringItOn : ScriptableSkill
    {
        /// <summary>
        /// Commands map in order: [0] damage when the target has less Life than the hero, [1]
        /// damage otherwise, [2] push distance, [3] damage for being pushed into another unit.
        /// </summary>
        private string dmgStr;
        private string dmgLowerStr;
		private string pushRangeStr;
		private string coliDmgStr;
        private IMoverControllable lastTarget;
        private EntityBoost wrestleStun;
        private float coliDmg;

        public BringItOn() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
            dmgLowerStr = commands[1];
			pushRangeStr = commands[2];
			coliDmgStr = commands[3];
            // One boost object serves both hero and target, so both are stunned for the same 1.5
            // seconds that AfterWrestle waits.
            wrestleStun = new EntityBoost(1, false, BoostType.Stunned, 1.5f, hero, skillParent);
		}

        public override bool Activate(IEntityControllable target)
        {
            if (!target.IsMover)
            {
                ShowSkillMessage(LanguageManager.GetLocalizedString(LocalizationKey.CANNOT_TARGET_UNIT));
                return false;
            }

            lastTarget = (IMoverControllable) target;
            // Pulls the target to the edge of the hero facing it. Example: hero at (0,0,0) with
            // Radius 1 and target at (5,0,0) ends at (1,0,0) after 0.1 seconds.
            lastTarget.Controller.SlideToPosition(hero.Position + (target.Position - hero.Position).normalized * hero.Radius, 0.1f);
            lastTarget.Trans.LookAt(hero.Trans, Vector3.up);
            hero.Controller.HandleEntityBoost(wrestleStun);
            lastTarget.Controller.HandleEntityBoost(wrestleStun);

			// The 1.5 second delay matches the stun length, so the outcome is resolved as both
			// stuns end.
			skillParent.RunFunAfterTime(AfterWrestle, 1.5f);
            return true;
        }

        private void AfterWrestle()
        {
            // Only the hero's state is checked; a target that died during the wrestle still goes
            // through the damage and slide below.
            if (hero.State == EntityState.Dead)
            {
                return;
            }
            
			float pushRange = CalcStr(pushRangeStr);
            Vector3 newPos;
            // Life values are compared when the wrestle ends, not when it started. A weaker target
            // takes the [0] damage with standard AP scaling and is pushed behind the hero;
            // otherwise it takes the [1] damage scaled with 0.5f and is pushed ahead of the hero.
            if (lastTarget.Life < hero.Life)
            {
                float dmg = CalcStr(dmgStr);
                dmg = ScaleToAP(dmg);
                lastTarget.Controller.HandleHit(dmg, hero, skillParent);
                newPos = hero.Position - hero.Trans.forward * pushRange;
            }
            else
            {
                float dmg = CalcStr(dmgLowerStr);
                dmg = ScaleToAP(dmg, 0.5f);
                lastTarget.Controller.HandleHit(dmg, hero, skillParent);
                newPos = hero.Position + hero.Trans.forward * pushRange;
            }
            lastTarget.Controller.SlideToPosition(newPos, 0.2f);

			// Scans the straight path from the hero to the push destination, using the target's
			// radius as the width, for a unit the target would run into.
			List<Entity> colidEnts = QuadTreeFinder.FindInLine(new Vector2(hero.Position.x, hero.Position.z),
                new Vector2(newPos.x, newPos.z), lastTarget.Radius);
            foreach (Entity ent in colidEnts)
            {
                // The first live, targetable unit other than the hero and the target triggers one
                // collision hit and the loop stops, so several units in the path still give a
                // single hit. Team is not checked, so allies in the path count too.
                if (ent.State != EntityState.Dead && ent.Id != hero.Id && ent.Id != lastTarget.Id && ent.IsTargetable)
                {
                    // Stored in a field because ColidHit takes no parameters. The damage lands on
                    // the pushed target 0.1 seconds later, not on the unit it hit.
                    coliDmg = CalcStr(coliDmgStr);
                    coliDmg = ScaleToAP(coliDmg);
                    skillParent.RunFunAfterTime(ColidHit, 0.1f);
                    break;
                }
            }
        }

        private void ColidHit()
        {
            lastTarget.Controller.HandleHit(coliDmg, hero, skillParent);
        }
    }

	// if target is enemy tower - force nearlest spawns to attack it, 
    //  if is hero slow him for a long time, do stun for few sec + atack nearlest spawns to  him
    public class TakeThatDown : ScriptableSkill
    {
        private enum UsedFX
        {
            TakeThatDown,
        }
        /// <summary>
        /// Commands map in order: [0] wrestle time formula for towers, [1] damage to a hero target,
        /// [2] wrestle time formula for hero targets.
        /// </summary>
        private string captureStr;
        private string dmgStr;
        private string heroStunTimeStr;
        private float dmg;
        private EntityBoost slow;
        private IHeroControllable lastTarget;
        public TakeThatDown() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            captureStr = commands[0];
            dmgStr = commands[1];
            heroStunTimeStr = commands[2];
        }

        public override bool Activate(IEntityControllable target)
        {
            if (target.EntityType != EType.Hero && target.EntityType != EType.Tower)
            {
                ShowSkillMessage(LanguageManager.GetLocalizedString(LocalizationKey.CAN_TARGET_ONLY_TOWERS_AND_HEROES));
                return false;
            }
            if (!target.IsTargetable || target.State == EntityState.Dead)
            {
                return false;
            }
            // Picks the hero formula for heroes and the capture formula for towers. The time
            // travels to towers only inside the taunt commands.
            float wrestleTime = CalcStr(target.EntityType == EType.Hero ? heroStunTimeStr : captureStr);
            string[] taunt = new string[] { "TakeThatDown", target.Id.ToString(), wrestleTime.ToString() };

            // Searches an 8 by 8 square centred on the hero (corner at x-4, z-4). Only live spawns
            // of the hero's team that this hero owns and whose name contains "Yarpen" are ordered.
            List<Entity> sameTeamEnemys = QuadTreeFinder.FindRect(hero.Position.x - 4, hero.Position.z - 4, 8, 8);

            foreach (Entity enemy in sameTeamEnemys)
            {
                if (enemy.EntityTeam == hero.EntityTeam && enemy.EntityType == EType.Spawn)
                {
                    ISpawnControllable spawn = (ISpawnControllable)enemy;
                    if (spawn.SpawnOwner.Id == hero.Id && spawn.EntityName.Contains("Yarpen") && enemy.State != EntityState.Dead)
                    {
                        ((IMovingSpawnControllable)spawn.Controller.Entity).AttackTarget = target;

                        if (target.EntityType == EType.Tower)
                        {
                            spawn.Commands = taunt;
                            //spawn won't attack the tower, instead try to preform taunt
                        }
                        else
                        {
                            ((IMovingSpawnControllable)spawn).Controller.SlideToPosition(target.Position + (spawn.Position - target.Position).normalized * target.Radius, 0.2f);
                            spawn.State = EntityState.Run;
                            spawn.Trans.LookAt(target.Trans, Vector3.up);
                            ((IMovingSpawnControllable)spawn).AttackTarget = target;
                            // Each qualifying spawn schedules its own HitAfterTime 0.1 to 0.3
                            // seconds later, so three spawns give three hits and three slow
                            // applications.
                            skillParent.RunFunAfterTime(HitAfterTime, 0.2f + UnityEngine.Random.Range(-0.1f, 0.1f));
                        }
                    }
                }
            }

            // These fields are set after the loop but before any scheduled HitAfterTime can run,
            // which is the order HitAfterTime depends on. A tower activation leaves them as the
            // last hero activation set them.
            if (target.EntityType == EType.Hero)
            {
                lastTarget = (IHeroControllable)target;
                dmg = CalcStr(dmgStr);
                dmg = ScaleToAP(dmg);
                // Rebuilt on each hero activation: a -0.2 movement speed boost lasting 3 seconds,
                // created with the skill's NameHashCode + 11 as one of its arguments.
                slow = new EntityBoost(-0.2f, false, BoostType.MSpeed, 3, hero, skillParent, "Blocked by dwarfs", skillParent.NameHashCode + 11, 10);
            }

            // The effect is spawned at the hero's position for both target types. Activation
            // returns true even when no spawn was found to order.
            EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.instance.trans, hero.Position, Quaternion.identity);

            return true;
        }

        private void HitAfterTime()
        {
            lastTarget.Controller.HandleEntityBoost(slow);
            lastTarget.Controller.HandleHit(dmg, hero, skillParent);
        }
    }

	//allow hero degrade stance usage
	public class StandFirmPassive : ScriptableSkill
	{
		/// <summary>
		/// Updated only on calls that see a non-Firm stance, so it marks the last moment the hero
		/// was known to be out of Firm. Its initial 0 means a Firm stance set before any such call
		/// is already past the 10 second limit.
		/// </summary>
		private float lastNonFirmStanceTime;

		public StandFirmPassive() { }

		public override void Initialize(string[] commands, Skill skillParent)
		{
            base.Initialize(commands, skillParent);
		}

		public override bool Activate()
		{
			if (hero.Stance == (int)HeroStance.Firm)
			{
				// Each call in Firm stance spends 5 mana before the exit checks run.
				hero.LostMana += 5;
				//disable the stun if don't have enough mana for next tick of stun or stance is up to long.
				if (hero.Mana < 5 || lastNonFirmStanceTime + 10 < Time.time)
				{
					// Firm ends when under 5 mana remains after paying, or when more than 10
					// seconds have passed since the last non-Firm call. Example: last non-Firm
					// seen at t=20, so a Firm call at t=30.1 resets the stance.
					hero.Stance = (int)HeroStance.Normal;

					//force mages to do not wait more, reseting their timers with some time for target to escape.
					List<Entity> entities = QuadTreeFinder.FindRect(hero.Position.x - 5, hero.Position.z - 5, 10, 10);
					
					foreach (Entity enemy in entities)
					{
						if (enemy.EntityTeam == hero.EntityTeam && enemy.EntityType == EType.Spawn)
						{
							ISpawnControllable spawn = (ISpawnControllable)enemy;
							if (spawn.SpawnOwner.Id == hero.Id && spawn.EntityName.Contains("Yarpen") &&
								enemy.State != EntityState.Dead)
							{
								// Applies SetLostEntityLife(10000) to every matching spawn in the
								// 10 by 10 square around the hero. The filter is the same team,
								// owner, name and alive check used by TakeThatDown.
								spawn.Controller.SetLostEntityLife(10000);
							}
						}
					}
				}
			}
			else
			{
				lastNonFirmStanceTime = Time.time;
			}
			return true;
		}
	}

	//make hero stand firm
	public class StandFirm : ScriptableSkill
	{
		public StandFirm() { }

		public override bool Activate()
		{
			// Only sets the stance; the mana cost and the exit from Firm are handled by
			// StandFirmPassive.
			hero.Stance = (int)HeroStance.Firm;
			// The effect index comes from UsedFx.StandFirm, which is 0, so FXEffects must hold at
			// least one entry.
			EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.StandFirm], EffectManager.instance.trans, hero.Position, Quaternion.identity);
			return true;
		}

		private enum UsedFx
		{
			StandFirm
		}
	}

	//trow axe in skillshot direction
	//do diferent dmg deppending on range from and spin axe around himself
	public class CleavingThrow : ScriptableSkill
    {
        private TrackingBulletEffect trackingBullet;
        /// <summary>
        /// Set up in Activate as [end, beg]: the axe travels to the aimed end point, and the second
        /// entry is replaced with the hero's current position so the axe comes back to the hero.
        /// </summary>
        private Vector3[] waypoints;

        private string dmg0_2Str;
        private string dmg2_4Str;
        private string dmg4_5Str;
        private float dmg0_2;
        private float dmg2_4;
        private float dmg4_5;
        /// <summary>
        /// Shared by all hits, so every enemy struck gets the same 3 second Bleeding boost before
        /// any damage is applied.
        /// </summary>
        private EntityBoost bleed;
        public CleavingThrow() { }
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmg0_2Str = commands[0];
            dmg2_4Str = commands[1];
            dmg4_5Str = commands[2];
            bleed = new EntityBoost(1, false, BoostType.Bleeding, 3, hero, skillParent);
        }
        
        public override void OnBulletSpawn(BulletEffect bullet)
        {
            base.OnBulletSpawn(bullet);
            // The cast throws unless the spawned bullet is a TrackingBulletEffect. UpdateWaypoints
            // reads the waypoints array built in Activate, so Activate must run before the bullet
            // spawns.
            trackingBullet = (TrackingBulletEffect) bullet;
            UpdateWaypoints();
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            waypoints = new[] { end, beg };
            // The three damage values are calculated and AP-scaled once at cast time, so stat
            // changes during the flight do not affect them.
            dmg0_2 = CalcStr(dmg0_2Str);
            dmg0_2 = ScaleToAP(dmg0_2);
            dmg2_4 = CalcStr(dmg2_4Str);
            dmg2_4 = ScaleToAP(dmg2_4);
            dmg4_5 = CalcStr(dmg4_5Str);
            dmg4_5 = ScaleToAP(dmg4_5);
            return true;
        }

        private void UpdateWaypoints()
        {
            // The one-second refresh loop stops once lastBullet is null.
            if (lastBullet == null) return;

            // Updating the return point each second lets the axe follow the hero if it moves while
            // the axe is in flight.
            waypoints[1] = hero.Position;
            trackingBullet.DefineWaypoints(waypoints);
            skillParent.RunFunAfterTime(UpdateWaypoints, 1f);
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            // Same-team or untargetable units are skipped after the base hit handling has already
            // run.
            if (target.EntityTeam == hero.EntityTeam || !target.IsTargetable) return;
            target.Controller.HandleEntityBoost(bleed);
            // Distance is measured from the hero's position at impact, not from the throw origin.
            // Squared distances avoid a square root: a target 3 units away gives 9, which is not
            // below 4 but is below 16, so it takes dmg2_4. Anything at 4 units or more takes
            // dmg4_5, with no upper limit.
            if ((target.Position - hero.Position).sqrMagnitude < 2 * 2)
            {
                target.Controller.HandleHit(dmg0_2, hero, skillParent);
            }
            else if ((target.Position - hero.Position).sqrMagnitude < 4 * 4)
            {
                target.Controller.HandleHit(dmg2_4, hero, skillParent);
            }
            else
            {
                target.Controller.HandleHit(dmg4_5, hero, skillParent);
            }
        }
    }
}
