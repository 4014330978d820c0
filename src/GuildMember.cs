/*
 * Serializable pairing of a Guild with a nested Rank of Leader, Officer or Member.
 */
using System;

[Serializable]
public struct GuildMember
{
    public Guild guild;
    public Rank rank;

    public enum Rank
    {
        Leader,
        Officer,
        Member
    }
}
