/*
 * Serializable holder of avatar lists, a default avatar id and a current season number; the empty
 * constructor leaves every list null.
 */
using System;
using System.Collections.Generic;
using Assets._OutGame;

[Serializable]
public class AvatarData
{
	public List<AvatarModel> AvaiableAvatars;
	public string DefaultAvatarId;
	public List<AvatarSeason> AvatarSesons;
	public int CurrentSeason;
	public List<AvatarRankModel> AvatarRanks;

	public AvatarData()
	{
	}
}
