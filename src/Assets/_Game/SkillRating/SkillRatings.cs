/*
 * Implements an Elo-style rating update. ExpectedResult turns two team rating sums into a win
 * probability, and the caller passes that probability, together with the actual result, to
 * NewSkillConfidence and NewSkillRating. A result of 0.5 or more counts as a win.
 */
using System;

namespace Assets._Game.SkillRating
{
	/// <summary>
	/// Based on http://forums.steampowered.com/forums/showthread.php?t=1390016
	/// </summary>
	class SkillRatings
	{
		public float ExpectedResult(float teamRatingSum, float opponentTeamRatingSum)
		{
			// Equal sums give 10^0, so the result is 0.5. An opponent 400 higher gives 1/(1+10),
			// about 0.09.
			double num = (opponentTeamRatingSum - teamRatingSum) / 400;
			double pow = Math.Pow(10, num);
			return (float)(1 / (1 + pow));
		}

		public float NewSkillConfidence(float skillConfidence, float gameResult, float expectedResult)
		{
			if (gameResult >= 0.5)
			{
				// An unexpected win raises confidence: expected 0.25 adds 2, while expected 0.8
				// subtracts 0.75. The result always stays within 25 to 120.
				return Clamp(skillConfidence + (float)Math.Min(1 / expectedResult - 2, 25), 25.0f, 120.0f);
			}
			// Capping expectedResult at 0.99 keeps the divisor above zero, so the term is at most
			// 98 before the cap of 25.
			return Clamp(skillConfidence + (float)Math.Min(1 / (1 - Math.Min(expectedResult, 0.99f)) - 2, 25), 25.0f,
				120.0f);
			
		}

		public float NewSkillRating(float skillRating, float averageTeamRating, float skillConfidence, float gameResult, float expectedResult)
		{
			if (gameResult >= 0.5)
			{
				// Rating 1000, team average 1200, confidence 40 and expected 0.4 give 1000 +
				// 0.6·40·1.2 = 1028.8. Players below their team's average gain more on a win.
				return skillRating + (gameResult - expectedResult) * skillConfidence * (averageTeamRating / skillRating);
			}
			return skillRating + (gameResult - expectedResult) * skillConfidence * (skillRating / averageTeamRating);
		}
        
		public static float Clamp(float value, float min, float max)
		{
			return value < min
				? min
				: (value > max ? max : value);
		}
	}
}
