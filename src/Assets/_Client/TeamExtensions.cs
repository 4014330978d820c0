/*
 * Team helpers: lazily cached member counts of the Team and EType enums, plus an enemy test and an
 * opposite-side lookup that treat Team.None as neutral.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
namespace Assets._Client
{
	public static class TeamExtensions
	{
		static int etypeCount;
		/// <summary>
		/// Zero means not yet computed, so each count comes from Enum.GetValues on first access and
		/// is reused afterwards.
		/// </summary>
		static int teamCount = 0;
        public static int TeamCount {
            get {
                if(teamCount == 0) teamCount = Enum.GetValues(typeof (Team)).Length;
                return teamCount;
            }
        }
        public static int EtypeCount {
            get {
                if(etypeCount == 0) etypeCount = Enum.GetValues(typeof (EType)).Length;
                return etypeCount;
            }
        }
        public static bool IsEnemy(this Team myTeam, Team otherTeam)
        {
            if(Team.None == myTeam || Team.None == otherTeam)
                return false;
            return myTeam != otherTeam;
        }
		/// <summary>
		/// Only West and East map to each other; every other value, None included, yields None.
		/// </summary>
		public static Team Enemy(this Team myTeam)
		{
			if (Team.West == myTeam)
				return Team.East;
			if (Team.East == myTeam)
				return Team.West;
			return Team.None;
		}
	}
}
