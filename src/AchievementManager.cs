/*
 * Tracks achievement definitions and the current user's achievement records, turns progress
 * increments into server updates, and raises a static event when an increment reaches an
 * achievement's maximum. AddProgressToAchievement looks up the definition and any existing user
 * record, decides whether the achievement is earned, starts a job that stores the new progress
 * value, then starts a job that fetches the user's achievements again. Both lists are plain public
 * properties, so whatever assigns them decides what the lookups see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

/// <summary>
/// Handles recording achievements to send to the server when appropriate. 
/// It also holds the list of achievements and status for the current user (this session only)
/// </summary>
public class AchievementManager : Singleton<AchievementManager> {

    #region Event Handler

    public static event Action<UserAchievement> achievementEarnedEvent;

	#endregion

    private List<UserAchievement> _userAchievements = new List<UserAchievement>();

    public List<UserAchievement> UserAchievements {
        get { return _userAchievements; }
        set { _userAchievements = value; }
    }

    private List<AchievementDef> _achievementDefs = new List<AchievementDef>();

    public List<AchievementDef> AchievementDefs {
        get { return _achievementDefs; }
        set { _achievementDefs = value; }
    }

    public void achievementEarned(UserAchievement achievement)
    {
    
		if (achievementEarnedEvent != null)
		{
			achievementEarnedEvent(achievement);
		}
    }
   
    public AchievementDef GetAchievementByID(string achievementID) {
        return AchievementDefs.FirstOrDefault(achievement => achievement.Id == achievementID);
    }

    public UserAchievement GetUserAchievementByID(string achievementID) {
        return UserAchievements.FirstOrDefault(achievement => achievement.AchievementDefID == achievementID);
    }

    public void AddProgressToAchievement(string achievementID, int progress) {
		// Progress is recorded only in multiplayer; otherwise the call does nothing, not even the
		// refresh.
		if(!NetworkManager.instance.isMultiplayer) {
			return ;
		}

        AchievementDef achievementDef = GetAchievementByID(achievementID);
        if (achievementDef == null) {
			Debug.LogWarning("AchievementManager::AddProgressToAchievement() - Trying to add progress to an achievement that doesn't exist: " + achievementID);			
            return;
        }
        UserAchievement userAchievement = GetUserAchievementByID(achievementID);
        // With no user record yet, the increment is the whole progress: e.g. max 5 and progress 5
        // raises the event with a record built from the definition, then stores 5.
        if (userAchievement == null) {
            if (progress >= achievementDef.MaxProgress) {
                achievementEarned(AchievementDefToUserAchievement(achievementDef, progress));
            }
           SetAchievementProgress(achievementID, progress);
        }

        else if (userAchievement.Progres < userAchievement.MaxProgress) {
            // E.g. stored 3 of 5 plus 2 gives 5, which raises the event before 5 is stored, so the
            // record passed to handlers still holds 3.
            if (progress + userAchievement.Progres >= userAchievement.MaxProgress) {
                achievementEarned(userAchievement);
            }
            SetAchievementProgress(achievementID, userAchievement.Progres + progress);
        }
		
		// Runs after every path that found a definition, including the one that sent nothing.
		GetUserAchievements();
    }

    private void SetAchievementProgress(string achievementId, int progress) {
        new JobSetAchievementProgress { userID = ServiceManager.User.UserId, achID = achievementId, newProgressValue = progress }.Start();
    }

    private void GetUserAchievements() {
        new JobGetUserAchievements { userID = ServiceManager.User.UserId }.Start();
    }

    public static UserAchievement AchievementDefToUserAchievement(AchievementDef achievementDef, int progress) {
        return new UserAchievement {
            Progres = progress,
            AchievementDefID = achievementDef.Id,
            MaxProgress = achievementDef.MaxProgress,
        };
    }
}
