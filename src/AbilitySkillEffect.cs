/*
 * Serializable pair of a string value and an integer stack size.
 */
using System;




[Serializable]
public class AbilitySkillEffect
{
    #region Fields

    public string value;

    public int stackSize;

    #endregion Fields
}
