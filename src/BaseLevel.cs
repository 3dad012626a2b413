/*
 * Holds one level's authored settings as a Unity ScriptableObject and turns them into runtime
 * objects. OnEnable clears the caches and rebuilds the enabled color list and the smallest boov
 * size. The Restriction and Goals properties build their objects on first read and keep them until
 * the next OnEnable, and Reset resets only the objects built so far. GetObstacleCount loads the
 * obstacle pack prefabs once and tallies level objects by type. GetABTestingInstance returns
 * either this asset or a clone carrying A/B override values, and rebuilds that choice whenever the
 * A/B data version changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Colors = Boov.Colors;

public abstract class BaseLevel : ScriptableObject
{
	public bool isMiniMapLevel;
	public bool IsTestLevel;
	public Level TutorialAttached;			//set by level.cs if this is, or another level is a tutorial level
	public string OptionalTitleKey = string.Empty;
	public string TutorialId;
	public bool TutorialUsesSameObstaclePackAsLevel = false;
	public InspectorVar.Resource BackgroundTexture;
	public InspectorVar.Resource GroundPrefab;
	public ScoringTable Scoring;
	public int BoovCount;
	public string Music;
	public int MaximumFeelingBoovieMultiplier = 3;
	public List<int> StarRatingRequirements = new List<int>();

	[HideInInspector] public int RainbowSpawnRate;
	public bool IsFixedGrid;	//denotes if boovs spawn in a fixed cell grid or at random points in space
	public List<DifferentSizedBoovOdds> DifferentSizedBoovOddsList = new List<DifferentSizedBoovOdds>();
	public List<InspectorVar.Resource> ObstaclePacks = new List<InspectorVar.Resource>();
	public List<OtherObjectToSpawn> OtherObjectsToSpawn = new List<OtherObjectToSpawn>();

	[HideInInspector] public BaseLevel.RestrictionType RestrictionSelected;
	[HideInInspector] public float TimeLimitValue;
	[HideInInspector] public int LimitedMovesValue;
	/// <summary>
	/// Each entry is split on ';' by GetGoals: part 0 is the goal's JSON and part 1 is its type
	/// name, so every entry needs at least one ';'.
	/// </summary>
	[SerializeField][HideInInspector] private List<string> _serializedGoals;

	/// <summary>
	/// OnEnable reads these flags to build _colors in this fixed order, and GetColorOdds returns
	/// the matching odds field.
	/// </summary>
	[HideInInspector] public bool Blue;				[Range( 0, 100.0f)][HideInInspector] public float BlueOdds;
	[HideInInspector]  public bool Green;			[Range( 0, 100.0f)][HideInInspector] public float GreenOdds;
	[HideInInspector] public bool Orange;			[Range( 0, 100.0f)][HideInInspector] public float OrangeOdds;
	[HideInInspector] public bool Pink;				[Range( 0, 100.0f)][HideInInspector] public float PinkOdds;
	[HideInInspector] public bool Purple;			[Range( 0, 100.0f)][HideInInspector] public float PurpleOdds;
	[HideInInspector] public bool Red;				[Range( 0, 100.0f)][HideInInspector] public float RedOdds;
	[HideInInspector] public bool Yellow;			[Range( 0, 100.0f)][HideInInspector] public float YellowOdds;
	[HideInInspector] public bool DarkBlue;			[Range( 0, 100.0f)][HideInInspector] public float DarkBlueOdds;

	[HideInInspector] public int MaxObjectiveOnScreen;
	[HideInInspector] public int ObjectiveSpawnRate;
	[HideInInspector] public bool SpawnObjectAtBeginning;
    [HideInInspector] public bool CompleteGoalsInOrder;
	[HideInInspector] public bool EndOnGoalCompletion = true;
	[HideInInspector] public List<RequirementBase> Requirements = new List<RequirementBase>();

	[HideInInspector] public int BombDetonationCounter = 5;
	[HideInInspector][SerializeField] protected List<int> _goalSelected = new List<int>();
	[SerializeField][HideInInspector] protected List<int> _obstacleSelected = new List<int>();
	[HideInInspector][SerializeField] protected List<bool> _clearAll = new List<bool>();
	[SerializeField][HideInInspector] protected List<int> _matchNumberClearObstacle = new List<int>();
	[SerializeField][HideInInspector] protected List<int> _objectDeliveryIcon = new List<int>();
	[SerializeField][HideInInspector] protected List<int> _minimumScore = new List<int>();
	[SerializeField][HideInInspector] protected List<int> _colorSelected = new List<int>();
	[SerializeField][HideInInspector] protected List<int> _matchNumberMatchGoal = new List<int>();
	[HideInInspector][SerializeField] protected List<int> _powerBoovSelected = new List<int>();
	[HideInInspector][SerializeField] protected List<int> _boovPowerTargetGoal = new List<int>();
	[SerializeField][HideInInspector] protected List<int> _boovPowerColorSelected = new List<int>();
	[HideInInspector][SerializeField] protected List<int> _completionScore = new List<int>();
	[HideInInspector][SerializeField] protected int _arraySizeGoals;

	protected Dictionary<string, int> _obstacleCounts;	//maintains a dictionary of obstacle -> count
	protected int _totalObstacleCount;					//counts total obstacle count
	/// <summary>
	/// Set only in OnEnable, from the smallest Size in DifferentSizedBoovOddsList.
	/// </summary>
	protected float _minBoovSize;
	protected RestrictionBase _cachedRestriction;
	protected List<GoalBase> _cachedGoals;
	protected List<Colors> _colors = new List<Colors>();

	/// <summary>
	/// -1 means no A/B version has been checked yet, so the first GetABTestingInstance call
	/// compares unequal unless the data's own version is -1.
	/// </summary>
	protected BaseLevel _currentAbTestingInstance = null;
	protected int _currentAbTestingInstanceVersion = -1;

	#region Property
	public RestrictionBase Restriction					{ get { return GetRestriction(); } }
	public List<GoalBase> Goals							{ get { return GetGoals(); } }
	public int DifferentBoovTypeCount					{ get { return _colors.Count; } }
	public float MinBoovSize							{ get { return _minBoovSize; } }
	#endregion
	/// <summary>
	/// Any color without a case here, including one whose flag is off, still gets its odds field or
	/// 0 if unlisted; the flags are not consulted.
	/// </summary>
	public float GetColorOdds(Boov.Colors color)
	{
		switch(color)
		{
		case Colors.Blue:	return BlueOdds;
		case Colors.Green:	return GreenOdds;
		case Colors.Orange:	return OrangeOdds;
		case Colors.Pink:	return PinkOdds;
		case Colors.Purple:	return PurpleOdds;
		case Colors.Red:	return RedOdds;
		case Colors.Yellow:	return YellowOdds;
		case Colors.DarkBlue: return DarkBlueOdds;
		}
		return 0;
	}
	/// <summary>
	/// Clearing the caches here makes goals and restriction rebuild from the current serialized
	/// values on next read.
	/// </summary>
	private void OnEnable()
	{
		_currentAbTestingInstanceVersion = -1;
		_currentAbTestingInstance = null;
		_cachedRestriction = null;
		_cachedGoals = null;

		_colors.Clear();
		if(Blue)	_colors.Add(Colors.Blue);
		if(Green)	_colors.Add(Colors.Green);
		if(Orange)	_colors.Add(Colors.Orange);
		if(Pink)	_colors.Add(Colors.Pink);
		if(Purple)	_colors.Add(Colors.Purple);
		if(Red)		_colors.Add(Colors.Red);
		if(Yellow)	_colors.Add(Colors.Yellow);
		if(DarkBlue)_colors.Add(Colors.DarkBlue);

		// For sizes 1.5, 0.8 and 1.2 the loop leaves 0.8; a null or empty list gives 1.
		if(DifferentSizedBoovOddsList != null && DifferentSizedBoovOddsList.Count > 0)
		{
			float minimumSize = float.MaxValue;
			foreach(DifferentSizedBoovOdds it in DifferentSizedBoovOddsList)
			{
				if(it.Size < minimumSize)	minimumSize = it.Size;
			}
			_minBoovSize = minimumSize;
		}
		else
		{
			_minBoovSize = 1;
		}
	}

	/// <summary>
	/// If Restriction or Goals were never read, their caches are null and nothing is reset for
	/// them.
	/// </summary>
	public void Reset()
	{
		if(_cachedRestriction != null)
		{
			_cachedRestriction.Reset();
		}

		if(_cachedGoals != null)
		{
			foreach(GoalBase goal in _cachedGoals)
			{
				goal.Reset();
			}
		}
	}

	/// <summary>
	/// Returns the field itself, so changes a caller makes to the list change this level's colors
	/// until the next OnEnable.
	/// </summary>
	public List<Colors> GetColors()
	{
		return _colors;
	}

	/// <summary>
	/// Built once; later edits to TimeLimitValue or LimitedMovesValue have no effect until OnEnable
	/// clears the cache. If RestrictionSelected matches neither case, the result is null and the
	/// build is retried on the next read.
	/// </summary>
	private RestrictionBase GetRestriction()
	{
		if(_cachedRestriction == null)
		{
			if(RestrictionSelected == RestrictionType.TimeLimit)
			{
				TimeLimit timeLimit = new TimeLimit();
				timeLimit.Limit = TimeLimitValue;
				_cachedRestriction = timeLimit;
			}
			else if(RestrictionSelected == RestrictionType.LimitedMoves)
			{
				LimitedMoves limitedMoves = new LimitedMoves();
				limitedMoves.MaximumMoves = LimitedMovesValue;
				_cachedRestriction = limitedMoves;
			}
		}

		return _cachedRestriction;
	}

	/// <summary>
	/// For an entry like "{...};MatchGoal" the JSON before ';' is deserialized as MatchGoal. Type
	/// names not in the switch are skipped, so the list can be shorter than _serializedGoals.
	/// </summary>
	private List<GoalBase> GetGoals()
	{
		if(_cachedGoals == null)
		{
			_cachedGoals = new List<GoalBase>();
			for(int i = 0; i < _serializedGoals.Count; ++i)
			{
				string[] goalParts = _serializedGoals[i].Split(';');

				switch(goalParts[1])
				{
				case "ClearObstacles":
					_cachedGoals.Add(MirrorsJson.DeserializeObject<ClearObstacles>(goalParts[0]));
					break;
				case "EarnMinimumScore":
					_cachedGoals.Add(MirrorsJson.DeserializeObject<EarnMinimumScore>(goalParts[0]));
					break;
				case "MatchGoal":
					_cachedGoals.Add(MirrorsJson.DeserializeObject<MatchGoal>(goalParts[0]));
					break;
				case "BoovPowerGoal":
					_cachedGoals.Add(MirrorsJson.DeserializeObject<BoovPowerGoal>(goalParts[0]));
					break;
				}
			}
		}

		return _cachedGoals;
	}

	/// <summary>
	/// Base version always reports false; derived level types supply the real check.
	/// </summary>
	public virtual bool AreRequirementsMet()
	{
		return false;
	}

	public virtual bool AreRequirementsMetIgnoreProgressionGate(bool ignoreDebugFlag = false)
	{
		return false;
	}

	/// <summary>
	/// Thresholds are walked in order and the loop stops at the first one not reached. With [100,
	/// 200, 300] and score 250, i=0 gives 1, i=1 gives 2, i=2 breaks, so 2 stars. An empty list
	/// gives 0.
	/// </summary>
	public int GetStarRatingForScore(int score)
	{
		int starRating = 0;

		for(int i = 0; i < StarRatingRequirements.Count; ++i)
		{
			if(score < StarRatingRequirements[i])
				break;

			starRating = i + 1;
		}

		return starRating;
	}

	/// <summary>
	/// The tally is built on the first call only, which is also the only pass that adds to
	/// _totalObstacleCount. Keys are the types' ToString names, and inactive children are included.
	/// </summary>
	public int GetObstacleCount(Type type = null)
	{
		if(_obstacleCounts == null)
		{
			_obstacleCounts = new Dictionary<string, int>();

			for(int i = 0; i < ObstaclePacks.Count; ++i)
			{
				GameObject root = Resources.Load(ObstaclePacks[i].Path, typeof(GameObject)) as GameObject;
				LevelObject[] levelObjects = root.transform.GetComponentsInChildren<LevelObject>(true);

				for(int j = 0; j < levelObjects.Length; ++j)
				{
					Type currentType = levelObjects[j].GetType();
					string typeString = currentType.ToString();

					if(!_obstacleCounts.ContainsKey(typeString))
					{
						_obstacleCounts[typeString] = 0;
					}

					++_obstacleCounts[typeString];

					// A Boov with no CachedRigidBody is counted both under its own type and under
					// "ClusteredBoov".
					if(typeof(Boov).IsAssignableFrom(currentType) && (levelObjects[j] as Boov).CachedRigidBody == null)
					{
						if(!_obstacleCounts.ContainsKey("ClusteredBoov"))
						{
							_obstacleCounts["ClusteredBoov"] = 0;
						}

						++_obstacleCounts["ClusteredBoov"];
					}
					++_totalObstacleCount;
				}
			}
		}

		// Only when the type's own name is a key is its count returned; a "BoovCluster" type then
		// answers with the "ClusteredBoov" count. A null or unknown type returns the total across
		// all packs.
		if(type != null && _obstacleCounts.ContainsKey(type.ToString()))
		{
			if(type.ToString () != "BoovCluster")
				return _obstacleCounts[type.ToString()];
			else if(_obstacleCounts.ContainsKey("ClusteredBoov"))
				return _obstacleCounts["ClusteredBoov"];
		}
		return _totalObstacleCount;
	}

	/// <summary>
	/// Reads GameFlowManager's selected level rather than this asset. A mini map level gives
	/// "EventNo &lt;n&gt; LuckySeven &lt;level number&gt;"; any other gives the name without spaces
	/// in lower case, so "Level 12" becomes "level12".
	/// </summary>
	public string GetLeaderboardName()
	{
		if(GameFlowManager.Instance.SelectedLevel.isMiniMapLevel == true)
		{
			string leaderboardName = "EventNo " + Database.Instance.MiniMapData.EventNo + " LuckySeven " + (GameFlowManager.Instance.SelectedLevel as Level).LevelNumber.ToString();
			return leaderboardName;
		}
		return GameFlowManager.Instance.SelectedLevel.name.Replace(" ", string.Empty).ToLower();
	}

	public virtual BaseLevel GetABTestingInstance()
	{
		//make sure the instance is still valid
		if(_currentAbTestingInstanceVersion != Database.Instance.ABTestingData.Version)
		{

			// Storing the version before the lookup means the clone is rebuilt once per A/B data
			// version, not on every call.
			_currentAbTestingInstanceVersion = Database.Instance.ABTestingData.Version;

			ABTestingData.LevelDataOverride overrideData;
			if (isMiniMapLevel) {
				overrideData = Database.Instance.ABTestingData.GetMiniLevelDataOverride(this.name);
			}
			else{
				overrideData = Database.Instance.ABTestingData.GetLevelDataOverride(this.name);
			}
			// Without an override the earlier clone is destroyed, so the method falls back to
			// returning this asset.
			if(overrideData == null)
			{
				if(_currentAbTestingInstance != null)
				{
					GameObject.Destroy(_currentAbTestingInstance);
				}

				_currentAbTestingInstance = null;
			}
			else
			{
				// Instantiate copies the serialized fields; the name is reset because Unity
				// appends "(Clone)" to copied objects.
				_currentAbTestingInstance = ScriptableObject.Instantiate(this) as BaseLevel;

				_currentAbTestingInstance.name = this.name;

				if(overrideData.StarRequirements != null)
				{
					//clear the star rating requirements and replace with the overrides
					_currentAbTestingInstance.StarRatingRequirements.Clear();
					_currentAbTestingInstance.StarRatingRequirements.AddRange(overrideData.StarRequirements);
				}

				// The override object goes straight into the clone's cache so GetRestriction
				// returns it; any restriction that is not a TimeLimit is labeled LimitedMoves.
				if(overrideData.Restriction != null)
				{
					//give us the correct restriction (overridden)
					_currentAbTestingInstance._cachedRestriction = overrideData.Restriction;
					_currentAbTestingInstance.RestrictionSelected = overrideData.Restriction is TimeLimit ? RestrictionType.TimeLimit : RestrictionType.LimitedMoves;
				}

				// Override counts pair with goals by index and apply only when the two lists are
				// the same length. int.MaxValue turns a ClearObstacles goal into ClearAll and
				// leaves score and match goals unchanged; BoovPowerGoal is never changed.
				if(overrideData.GoalCounts != null && Goals.Count == overrideData.GoalCounts.Count)
				{
					for(int i = 0; i < _currentAbTestingInstance.Goals.Count; ++i)
					{
						GoalBase goal = _currentAbTestingInstance.Goals[i];
						int goalValue = overrideData.GoalCounts[i];
						if(goal is ClearObstacles)
						{
							if(goalValue == int.MaxValue)
							{
								(goal as ClearObstacles).ClearAll = true;
							}
							else
							{
								(goal as ClearObstacles).ClearAll = false;
								(goal as ClearObstacles).MatchNumber = goalValue;
							}
						}
						else if(goal is EarnMinimumScore && goalValue != int.MaxValue) 
							(goal as EarnMinimumScore).MinimumScore = goalValue;
						else if(goal is MatchGoal && goalValue != int.MaxValue)
							(goal as MatchGoal).MatchNumber = goalValue;
					}
				}

				// Negative override values mean keep the asset's own value.
				if(overrideData.RainbowSpawnRate >= 0)
					_currentAbTestingInstance.RainbowSpawnRate = overrideData.RainbowSpawnRate;

				if(overrideData.BombDetonationCounter >= 0)
					_currentAbTestingInstance.BombDetonationCounter = overrideData.BombDetonationCounter;

				if(overrideData.BoovCount >= 0)
					_currentAbTestingInstance.BoovCount = overrideData.BoovCount;

				// A null value keeps the asset's setting; otherwise its Value replaces it.
				if(overrideData.GoalObjectSpawnAtStart != null)
					_currentAbTestingInstance.SpawnObjectAtBeginning = overrideData.GoalObjectSpawnAtStart.Value;

				if(overrideData.GoalObjectSpawnEvery >= 0)
					_currentAbTestingInstance.ObjectiveSpawnRate = overrideData.GoalObjectSpawnEvery;

				if(overrideData.MaxGoalObjectOnScreen >= 0)
					_currentAbTestingInstance.MaxObjectiveOnScreen = overrideData.MaxGoalObjectOnScreen;

				// Entries are matched to overrides by prefab name; entries with no prefab or no
				// matching name keep their rates.
				for(int i = 0; i < _currentAbTestingInstance.OtherObjectsToSpawn.Count; ++i)
				{
					OtherObjectToSpawn otherObject = _currentAbTestingInstance.OtherObjectsToSpawn[i];
					ABTestingData.OtherObjectToSpawnOverride otherObjOverride;
					if(otherObject.Prefab != null &&  overrideData.OtherObjectToSpawnOverrides.TryGetValue(otherObject.Prefab.name, out otherObjOverride))
					{
						otherObject.SpawnRate = otherObjOverride.SpawnEvery;
						otherObject.MaxOnScreen = otherObjOverride.MaxOnScreen;
					}
				}
			}
		}

		// Callers get this asset whenever no override applies.
		return (_currentAbTestingInstance != null) ? _currentAbTestingInstance : this;
	}

	#region Inner Class
	/// <summary>
	/// Size feeds the minimum boov size computed in OnEnable.
	/// </summary>
	[System.Serializable]
	public class DifferentSizedBoovOdds
	{
		public float Size;
		[Range( 0, 100.0f)]
		public float Odds;
	}

	/// <summary>
	/// A/B overrides find these entries by Prefab name and replace MaxOnScreen and SpawnRate.
	/// </summary>
	[System.Serializable]
	public class OtherObjectToSpawn
	{
		public LevelObject Prefab;
		public int MaxOnScreen;
		public int SpawnRate;
	}
	#endregion

	/// <summary>
	/// GetRestriction builds a TimeLimit or LimitedMoves object from the matching value field for
	/// each member.
	/// </summary>
	public enum RestrictionType
	{
		TimeLimit,
		LimitedMoves
	}
}
