/*
 * Serializable plain record of one rank: its number, requirement, avatar graphic name and type.
 */
using System;

namespace Assets._OutGame
{
    [Serializable]
    public class RankData
    {
        public int Rank;

        public int Requirement;

        public string AvatarGraphicName;

        public RankType RankType;
    }
}
