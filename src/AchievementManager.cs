/*
 * Turns game progress into platform achievement reports. After a level ends, it checks first-level
 * and world-completion milestones, three-star progress for the world holding the level, and
 * lifetime counters from HomePlayerProfile.Achievements. Each is reported by achievement id
 * through GamePlatformServicesManager. Every public entry point makes its ReportAchievementCounter
 * calls first and then calls SendAchievements once at its end. Counter-based achievements are
 * reported with the current totals on every call, not only when a total changes.
 */
using UnityEngine;
using static GamePlatformServicesData;

public class AchievementManager : MonoBehaviour
{
	///<summary>
	/// To access this specific AchievementManager instance in other classes,
	/// simply use AchievementManager.Instance.AnyPublicMethod()
	///</summary>
	public static AchievementManager Instance
	{
		get
		{
			return sInstance;
		}
	}
	
	/// <summary>
	/// Level number that triggers the first-level achievement and its tutorial analytics event.
	/// </summary>
	private const int kFirstLevelNumber = 1;
	/// <summary>
	/// Set in Awake, so the last instance to awake wins, and Instance is null before any has.
	/// </summary>
	private static AchievementManager sInstance;
	
	///<summary>
	/// Awake is called when instantiating a new prefab
	///</summary>
	void Awake()
	{
	    sInstance = this;
	}

    /// <summary>
    /// Only a Level gets the level-number, world, score, ability and belly-tap updates. Color-match
    /// and rescued-baby counters are reported for every ended BaseLevel, and everything is sent in
    /// one SendAchievements call at the end.
    /// </summary>
    public void UpdateEndLevelRelatedAchievements(BaseLevel baseLevelEnded, bool levelPassed)
    {
        // Other BaseLevel types skip this whole block, and the type test means the cast below
        // cannot produce null.
        if(baseLevelEnded is Level)
        {
            Level endedLevel = baseLevelEnded as Level;
            
            // Achievement for completing first level
            if(endedLevel.LevelNumber == kFirstLevelNumber)
            {
                if(levelPassed)
                {
                    GamePlatformServicesManager.Instance.ReportAchievementCounter("Complete the first level", 1);
                    UnityService<AnalyticsService>.Instance.LogEvent (new Analytics.TutorialEvent("11_complete_level1"));
                }
            }
            
            // Achievements for completing Worlds
            int paris_first = WorldMap.Instance.GetWorldFirstLevel(1).LevelNumber;
            // World bounds for worlds 1 to 4 are read from WorldMap on every call rather than
            // fixed in this class.
            int paris_last = WorldMap.Instance.GetWorldLastLevel(1).LevelNumber;
            
            int florida_first = WorldMap.Instance.GetWorldFirstLevel(2).LevelNumber;
            int florida_last = WorldMap.Instance.GetWorldLastLevel(2).LevelNumber;
            
            int thailand_first = WorldMap.Instance.GetWorldFirstLevel(3).LevelNumber;
            int thailand_last = WorldMap.Instance.GetWorldLastLevel(3).LevelNumber;
            
            int australia_first = WorldMap.Instance.GetWorldFirstLevel(4).LevelNumber;
            int australia_last = WorldMap.Instance.GetWorldLastLevel(4).LevelNumber;
            
            // A world's last level reports its completion as a count of 1 only when passed; a
            // failed attempt on that level reports nothing.
            if(endedLevel.LevelNumber == paris_last && levelPassed != false)
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Complete Paris", 1);
            }
            else if(endedLevel.LevelNumber == florida_last && levelPassed != false)
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Complete Florida", 1);
            }
            else if(endedLevel.LevelNumber == thailand_last && levelPassed != false)
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Complete Thailand", 1);
            }
            else if(endedLevel.LevelNumber == australia_last)
            {
                if(levelPassed)
                {
                    GamePlatformServicesManager.Instance.ReportAchievementCounter("Complete Australia", 1);
                }
            }
            
            
            // The range checks pick the world that contains the level. For example, if Paris spans
            // levels 1 to 20, a level 7 result recomputes Paris three-star progress only.
            if(endedLevel.LevelNumber >= paris_first && endedLevel.LevelNumber <= paris_last)
            {
                UpdateWorldWithMaxStarsProgressCounter("Complete Paris with 3 Stars in every Level", paris_first, paris_last);
            }
            else if(endedLevel.LevelNumber >= florida_first && endedLevel.LevelNumber <= florida_last)
            {
                UpdateWorldWithMaxStarsProgressCounter("Complete Florida with 3 Stars in every Level", florida_first, florida_last);
            }
            else if(endedLevel.LevelNumber >= thailand_first && endedLevel.LevelNumber <= thailand_last)
            {
                UpdateWorldWithMaxStarsProgressCounter("Complete Thailand with 3 Stars in every Level", thailand_first, thailand_last);
            }
            else if(endedLevel.LevelNumber >= australia_first && endedLevel.LevelNumber <= australia_last)
            {
                UpdateWorldWithMaxStarsProgressCounter("Complete Australia with 3 Stars in every Level", australia_first, australia_last);
            }
            
            // These three lifetime reports follow only Level results, whereas the two below follow
            // every ended BaseLevel.
            UpdateTotalScoreAchievements();
            UpdateUseACharacterAbilityAchievements();
            UpdateTapCharacterBellyAchievement();
        }
        
        UpdateMatchColorAchievements();
        UpdateBabiesRescuedAchievements();
        
 
        // Flushes every report made above in a single call.
        GamePlatformServicesManager.Instance.SendAchievements();
    }
    
    /// <summary>
    /// Each color sends its matched count, divided by 10 with integer division, to all three of its
    /// tile achievements. For example, 2,345 blue matches reports 234 to each blue id.
    /// </summary>
    private void UpdateMatchColorAchievements()
	{
		GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 1000 Blue tiles", HomePlayerProfile.Achievements.BlueBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 10 000 Blue tiles", HomePlayerProfile.Achievements.BlueBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 100 000 Blue tiles", HomePlayerProfile.Achievements.BlueBoovsMatched / 10);
        
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 1000 Purple tiles", HomePlayerProfile.Achievements.PurpleBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 10 000 Purple tiles", HomePlayerProfile.Achievements.PurpleBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 100 000 Purple tiles", HomePlayerProfile.Achievements.PurpleBoovsMatched / 10);

        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 1000 Orange tiles", HomePlayerProfile.Achievements.OrangeBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 10 000 Orange tiles", HomePlayerProfile.Achievements.OrangeBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 100 000 Orange tiles", HomePlayerProfile.Achievements.OrangeBoovsMatched / 10);

        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 1000 Green tiles", HomePlayerProfile.Achievements.GreenBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 10 000 Green tiles", HomePlayerProfile.Achievements.GreenBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 100 000 Green tiles", HomePlayerProfile.Achievements.GreenBoovsMatched / 10);

        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 1000 Yellow tiles", HomePlayerProfile.Achievements.YellowBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 10 000 Yellow tiles", HomePlayerProfile.Achievements.YellowBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 100 000 Yellow tiles", HomePlayerProfile.Achievements.YellowBoovsMatched / 10);

        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 1000 Pink tiles", HomePlayerProfile.Achievements.PinkBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 10 000 Pink tiles", HomePlayerProfile.Achievements.PinkBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 100 000 Pink tiles", HomePlayerProfile.Achievements.PinkBoovsMatched / 10);

        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 1000 Red tiles", HomePlayerProfile.Achievements.RedBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 10 000 Red tiles", HomePlayerProfile.Achievements.RedBoovsMatched / 10);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Match 100 000 Red tiles", HomePlayerProfile.Achievements.RedBoovsMatched / 10);
	}
    
    /// <summary>
    /// The raw ability-use count goes unscaled to all three ability achievements.
    /// </summary>
    private void UpdateUseACharacterAbilityAchievements()
	{
		GamePlatformServicesManager.Instance.ReportAchievementCounter("Use a character ability 10 times", HomePlayerProfile.Achievements.UseACharacterAbilityCounter);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Use a character ability 100 times", HomePlayerProfile.Achievements.UseACharacterAbilityCounter);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Use a character ability 1000 times", HomePlayerProfile.Achievements.UseACharacterAbilityCounter);
	}
    
    /// <summary>
    /// Lifetime score is divided by 10,000 with integer division, so 1,234,567 reports 123 to each
    /// of the three score achievements.
    /// </summary>
    private void UpdateTotalScoreAchievements()
	{
		GamePlatformServicesManager.Instance.ReportAchievementCounter("Earn a life time total score of 1 000 000", HomePlayerProfile.Achievements.CumulatedTotalScore / 10000);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Earn a life time total score of 10 000 000", HomePlayerProfile.Achievements.CumulatedTotalScore / 10000);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Earn a life time total score of 100 000 000", HomePlayerProfile.Achievements.CumulatedTotalScore / 10000);
	}
    
    /// <summary>
    /// The same rescued count goes unscaled to all three rescue achievements.
    /// </summary>
    private void UpdateBabiesRescuedAchievements()
	{
		GamePlatformServicesManager.Instance.ReportAchievementCounter("Rescue 50 Baby Boovs", HomePlayerProfile.Achievements.BabiesRescued);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Rescue 100 Baby Boovs", HomePlayerProfile.Achievements.BabiesRescued);
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Rescue 1000 Baby Boovs", HomePlayerProfile.Achievements.BabiesRescued);
	}
    
    private void UpdateTapCharacterBellyAchievement()
	{
		GamePlatformServicesManager.Instance.ReportAchievementCounter("Tap a characters belly 20 times", HomePlayerProfile.Achievements.TapCharacterBelly);
	}
    
    /// <summary>
    /// Maps a character name constant to its unlock achievement with a count of 1. A name matching
    /// none of the five constants reports nothing, but SendAchievements still runs.
    /// </summary>
    public void UpdateUnlockCharacterAchievements(string name)
	{
		switch(name)
        {
            case Character.kTip:
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Unlock Tip", 1);
                break;
            }
            case Character.kSmek:
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Unlock Captain Smek", 1);
                break;
            }
            case Character.kLucy:
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Unlock Lucy", 1);
                break;
            }
            case Character.kKyle:
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Unlock Kyle", 1);
                break;
            }
            case Character.kPig:
            {
                GamePlatformServicesManager.Instance.ReportAchievementCounter("Unlock Pig", 1);
                break;
            }
            default:
                break;
        }
        
        GamePlatformServicesManager.Instance.SendAchievements();
    }
    
    /// <summary>
    /// Reports and sends at once, apart from any level result.
    /// </summary>
    public void ReportPigPurrAchievement()
    {
        GamePlatformServicesManager.Instance.ReportAchievementCounter("Make Pig purr", 1);
        GamePlatformServicesManager.Instance.SendAchievements();
    }
    
    /// <summary>
    /// Counts levels in the inclusive range that are completed with at least 3 stars. When the
    /// achievement data exists, that count becomes all-or-nothing: for levels 21 to 40 (20 levels),
    /// 19 qualifying levels report 0, while 20 report the achievement's ProgressCounters. If no
    /// data is found for the id, the raw count is reported instead.
    /// </summary>
    private void UpdateWorldWithMaxStarsProgressCounter(string achievementType, int beginLevelNumber, int endLevelNumber)
    {
        //Count the number of levels with 3 stars in the world
        int counter = 0;
        // Both bounds are inclusive, matching the endLevelNumber-beginLevelNumber+1 level count
        // used below.
        for(int i = beginLevelNumber; i <= endLevelNumber; i++)
        {
            if(HomePlayerProfile.Progression.GetLevelIsCompleted(i, false) && 
                HomePlayerProfile.Progression.GetLevelStarRating(i) >= 3)
            {
                counter++;
            }
        }
        
        // Get the achievement associated to the World
        GamePlatformServicesData.Achievement worldAchievement = GamePlatformServicesManager.Instance.GetAchievementDataById(achievementType);
        
        if(worldAchievement != null)
        {
            // Return 0 if not all levels of the world are 3 star rated
            counter = (counter < (endLevelNumber-beginLevelNumber+1)) ? 0 : worldAchievement.ProgressCounters;
        }
        
        // Reported on every call, including a value of 0 while the world is not fully
        // three-starred.
        GamePlatformServicesManager.Instance.ReportAchievementCounter(achievementType, counter);
    }
}
