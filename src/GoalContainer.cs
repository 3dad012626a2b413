/*
 * Builds a row of goal widgets for a level and animates a queue of "+score" popups. Assigning
 * Level clears the old children and creates one GoalUI per goal, from the first prefab that
 * accepts it. It then optionally resizes the background and spreads the widgets, with separator
 * bars between them, across its width. Update plays queued scores one at a time as a grow, hold
 * and shrink sequence. GetGoalUIForBoov and GetGoalUIForObjectDelivery let callers find the widget
 * that a piece or a delivery counts toward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GoalContainer : MonoBehaviour {

    public GameObject GoalSeparationBar;
    public tk2dSlicedSprite Background;
    public GameObject ScoreLabel;
    public GameObject GoalsParent;
    /// <summary>
    /// The first prefab whose IsForGoal returns true is used. A subclass such as the
    /// score-to-reach-only variant must therefore come before its base class, or the base will
    /// claim its goals first.
    /// </summary>
    public List<GoalUI> GoalUIPrefabsMoreSpecificFirst = new List<GoalUI>();
    public float Padding = 4.0f;

    public float ScorePopTime = 0.25f;
    public float ScoreStayTime = 3.0f;

    public bool ContainerResize;
    public float ContainerMinWidth;
    public float ContainerMaxWidth;


    public tk2dClippedSprite PauseButtonBackGround;

    public tk2dClippedSprite ScoreMeterBackGround;

    public float GoalBackGroundBuffer = 20f;

    public bool IsMainGoalContainer;

    /// <summary>
    /// Passed to IsForGoal as isForTopHUDUI, so it must be set before Level is assigned to change
    /// which prefabs are chosen.
    /// </summary>
    private bool _isFullFormat = true;

    public bool IsFullFormat {
        get {
            return _isFullFormat;
        }
        set {
            _isFullFormat = value;
        }
    }

    private List<GoalUI> _goalUIs = new List<GoalUI>();

    private Queue<int> _queuedScoresToShow = new Queue<int>();

    private BaseLevel _level;

    private tk2dTextMesh _cachedScoreLabelText;

    private float _originalScoreScaling = 0f;

    private float _scoreEndTime;
    private float _scoreDisappearTime;
    private float _currentScoreTimer = 0f;

    private Transform _goalsParentTransform;

    public Transform CachedGoalsParentTransform {
        get {
            if(_goalsParentTransform == null) {
                _goalsParentTransform = GoalsParent.transform;
            }
            return _goalsParentTransform;
        }
    }

    /// <summary>
    /// Copied onto each GoalUI only when it is created, so set this before assigning Level.
    /// </summary>
    public bool InGoalBanner {
        get;
        set;
    }

    public List<GoalUI> GoalUIs {
        get { return _goalUIs; }
    }

	private void Awake() {
        if(ScoreLabel != null) {
            _cachedScoreLabelText = ScoreLabel.GetComponent<tk2dTextMesh>();
            _originalScoreScaling = _cachedScoreLabelText.scale.x;
            // With the defaults of 0.25 and 3.0, the label hides at 3.5 s and starts shrinking at
            // 3.25 s. Both times are fixed here in Awake.
            _scoreEndTime = ScoreStayTime + 2 * ScorePopTime;
            _scoreDisappearTime = ScoreStayTime + ScorePopTime;
            ScoreLabel.SetActive(false);
        }
    }

    private void Update() {
		// Popups play only while the current level is a Level. Otherwise queued scores wait.
		if (ScoreLabel != null && LevelManager.Instance.Level is Level) {
			if (ScoreLabel.activeSelf) {
				_currentScoreTimer += Time.deltaTime;
				if (_currentScoreTimer > _scoreEndTime) {
					_currentScoreTimer = 0;
					ScoreLabel.SetActive(false);
				} else if (_currentScoreTimer > _scoreDisappearTime) {
					// The scale falls linearly over the last pop interval. At 3.375 s, (3.375 -
					// 3.25) / 0.25 = 0.5 gives half of the original scale.
					float tempScale = _originalScoreScaling * (1 - Mathf.Min (1, (_currentScoreTimer - _scoreDisappearTime) / ScorePopTime));
					_cachedScoreLabelText.scale = new Vector3 (tempScale, tempScale, 1);
				} else if (_currentScoreTimer <= ScorePopTime) {
					// The scale grows from zero to the original over the first pop interval.
					// Between that interval and the shrink, the scale is left as it was.
					float tempScale = _originalScoreScaling * Mathf.Min (1, (_currentScoreTimer) / ScorePopTime);
					_cachedScoreLabelText.scale = new Vector3 (tempScale, tempScale, 1);
				}
			} else if (_queuedScoresToShow.Count > 0) {
				// The next score starts only after the previous label has hidden. Starting from
				// zero scale makes each popup grow in.
				_cachedScoreLabelText.scale = Vector3.zero;
				_cachedScoreLabelText.text = "+" + SellariaLocalization.Instance.GetFormattedInt (_queuedScoresToShow.Dequeue ());
				ScoreLabel.SetActive (true);
			}
		}
    }

    public void ResetGoalUiVisuals()
    {
        for (int i = 0; i < _goalUIs.Count; i++)
        {
            _goalUIs[i].InitUI();
        }
    }

    public void ShowScore(int score) {
        if(ScoreLabel == null) {
            // Without a score label, scores are dropped instead of queued.
            return;
        }
        _queuedScoresToShow.Enqueue(score);
    }

    public GoalUI GetGoalUIForBoov(Boov boov) {
        // Bombs and boov babies only match unachieved ClearObstacles widgets of their obstacle
        // type, and never fall through to the colour search below.
        if (boov is Bomb || boov is BoovBaby) {
            foreach(GoalUI goalUI in _goalUIs) {
                ClearObstacles clearObstacles = goalUI.GetGoal() as ClearObstacles;
                if(clearObstacles != null) {
                    if(clearObstacles.Obstacle == ClearObstacles.ObstacleType.Bomb && boov is Bomb && !clearObstacles.IsAchieved()) {
                        return goalUI;
                    }
                    if(clearObstacles.Obstacle == ClearObstacles.ObstacleType.Switch && boov is Switch && !clearObstacles.IsAchieved()) {
                        return goalUI;
                    }
                    if (clearObstacles.Obstacle == ClearObstacles.ObstacleType.BoovBaby && boov is BoovBaby && !clearObstacles.IsAchieved()) {
                        return goalUI;
                    }
                }
            }
            return null;
        }
        foreach(GoalUI goalUI in _goalUIs) {
            MatchGoal matchGoal = goalUI.GetGoal() as MatchGoal;
            BoovPowerGoal boovPowerGoal = goalUI.GetGoal() as BoovPowerGoal;
            // Returns the first unachieved widget in list order. A power goal needs both the
            // colour and the boov's PreviousPower to match, while a match goal needs only the
            // colour.
            if(boovPowerGoal != null && !boovPowerGoal.IsAchieved()) {
                if (boovPowerGoal.Color == boov.Color && boovPowerGoal.BoovPower == boov.PreviousPower) {
                    return goalUI;
                }
            }
            else if(matchGoal != null && !matchGoal.IsAchieved() && matchGoal.Color == boov.Color) {

                return goalUI;
            }
        }
        return null;
    }

    public GoalUI GetGoalUIForObjectDelivery() {
        foreach(GoalUI goalUI in _goalUIs) {
            ClearObstacles clearObstaclesGoal = goalUI.GetGoal() as ClearObstacles;
            // Achievement is not checked here, so the first object-delivery widget is returned
            // even after its goal is done.
            if(clearObstaclesGoal != null && clearObstaclesGoal.Obstacle == ClearObstacles.ObstacleType.ObjectDelivery) {
                return goalUI;
            }
        }
        return null;
    }

    public BaseLevel Level {
        get { return _level; }
        set {
            // Every assignment tears down and rebuilds all widgets and separators, even when the
            // same level is assigned again.
            Clear();
            _level = value;
            CreateGoalsUI();
        }
    }

    private void CreateGoalsUI() {
        //Create the goals
        float goalsTotalWidth = 0;
        float padding = Padding;
		_goalUIs.Clear();
        GoalUI goalUI = null;
		for (int i = 0; i < _level.Goals.Count; i++)
        {
            goalUI = GetGoalUIObject(_level.Goals[i]);
            if(goalUI != null) {
                //Assign parent while keeping local scale
				var localScale = goalUI.CachedTransform.localScale;
				// Setting parent keeps the world transform, which would change the local scale
				// under a scaled parent. Restoring it keeps the prefab's size.
				goalUI.CachedTransform.parent = CachedGoalsParentTransform;
				goalUI.CachedTransform.localScale = localScale;
                goalsTotalWidth += goalUI.GetWidth();
                _goalUIs.Add(goalUI);
            }
        }

        // There is one padding gap per side of each widget. For example, three widgets 100 wide
        // with padding 4 give 300 + 4 × 4 = 316.
        goalsTotalWidth += padding * (_goalUIs.Count + 1);
        bool resized = false;
        if (ContainerResize) {
            resized = ResizeContainer(goalsTotalWidth);
            
        }
        float backgroundSpriteWidth = Background.dimensions.x;
        //if the grouped goal width is less than the background, add to the padding so that the goals are 
        //spread across the background and push the goals to the edges
        if(backgroundSpriteWidth > goalsTotalWidth) {
            // Leftover background width is shared among the gaps. For example, a 400-wide
            // background and a total of 316 add 84 / 4 = 21, making the padding 25.
            padding = padding + (backgroundSpriteWidth - goalsTotalWidth) / (_goalUIs.Count + 1);
        }

        //Position the goals
        float xPosition = padding;
        for (int i = 0; i < _goalUIs.Count; i++)
        {
            goalUI = _goalUIs[i];
            float eachGoalWidth = goalUI.GetWidth();
            // Places the widget's center at xPosition + width/2 from the left edge of a background
            // centered on the parent. The first widget 100 wide sits at 25 - 150 = -125.
            goalUI.transform.localPosition = new Vector3(xPosition - (backgroundSpriteWidth - eachGoalWidth) * 0.5f, 0f, 0f);

            if(goalUI is EarnMinimumScoreUI_ScoreToReachOnly || goalUI is EarnMinimumScoreUI) {
                // Only the first score widget gets a resizer, because resized is cleared
                // afterward. Its width shrinks by the overflow: a total of 500 against a maximum
                // of 400 removes 100.
                if (resized) {
                    AutoTextResizer resizer = goalUI.CompletionTextMesh.gameObject.AddComponent<AutoTextResizer>();
                    eachGoalWidth = goalUI.GetWidth() - (goalsTotalWidth - ContainerMaxWidth);
                    resizer.Width = eachGoalWidth;
                    resizer.Height = 60f;
                    goalUI.transform.localPosition = new Vector3(xPosition - (backgroundSpriteWidth - eachGoalWidth) * 0.5f, 0f, 0f);
                    resized = false;
                }
            }

            // Bars go only between neighbours, so n widgets get n - 1 bars. Each bar sits at this
            // widget's right edge plus half a padding gap.
            if (i != _goalUIs.Count - 1)
            {
                GameObject goalSeparationBar = GameObject.Instantiate(GoalSeparationBar);
                goalSeparationBar.name = "GoalSeparationBar" + i.ToString();
                goalSeparationBar.transform.parent = CachedGoalsParentTransform;
                goalSeparationBar.transform.localPosition = goalUI.transform.localPosition + new Vector3((eachGoalWidth + padding) * 0.5f, 0, 0);
                // When goals must be completed in order, the bars become tinted arrows.
                if (LevelManager.Instance.Level.CompleteGoalsInOrder) {
                    tk2dSprite separatorSprite = goalSeparationBar.GetComponentInChildren<tk2dSprite>();
                    separatorSprite.SetSprite("ArrowMissions");
                    separatorSprite.color = new Color(0.2588235f, 0.8549020f, 0.9764706f);
                }
                
                goalSeparationBar.SetActive(true);
            }

            xPosition += eachGoalWidth + padding;
        }
    }

    /// <summary>
    /// The main container spans the gap between the pause button and the score meter, less a buffer
    /// on each side, whatever the goals' width. Other containers clamp the goals' width, and only
    /// hitting the maximum asks for text resizing. The minimum is applied last, so it wins if it
    /// exceeds the maximum.
    /// </summary>
    private bool ResizeContainer(float totalGoalWidth) {
        if(Background == null) {
            return false;
        }
        float newWidth;
        bool resizeText = false;
        if (IsMainGoalContainer) {
            Vector3 pos = PauseButtonBackGround.transform.position;
            newWidth = pos.x - ScoreMeterBackGround.transform.position.x - 2 * GoalBackGroundBuffer;
        } else {
            newWidth = totalGoalWidth;
            if (newWidth > ContainerMaxWidth) {
                newWidth = ContainerMaxWidth;
                resizeText = true;
            }
            if (newWidth < ContainerMinWidth) {
                newWidth = ContainerMinWidth;
            }
        }
        Background.dimensions = new Vector2(newWidth, Background.dimensions.y);
        return resizeText;
    }

    private void Clear() {
        // Iterates backwards because detaching a child shifts the indices of the ones after it.
        // This also removes the separator bars.
        for (int i = CachedGoalsParentTransform.childCount - 1; i >= 0; i--)
        {
            GameObject goalUIChildObject = CachedGoalsParentTransform.GetChild(i).gameObject;
            // The background and the score label live under the same parent and must survive a
            // rebuild.
            if((Background != null && goalUIChildObject == Background.gameObject) || goalUIChildObject == ScoreLabel) {
                continue;
            }
            goalUIChildObject.transform.parent = null;
            DestroyObject(goalUIChildObject);
        }
		_goalUIs.Clear();
    }

    private GoalUI GetGoalUIObject(GoalBase goal) {

        for (int i = 0; i < GoalUIPrefabsMoreSpecificFirst.Count; i++)
        {
            GoalUI goalUIPrefab = GoalUIPrefabsMoreSpecificFirst[i];
            // The first match is instantiated and initialized with the goal and level before its
            // banner flag is copied. A goal that no prefab accepts gets no widget.
            if(goalUIPrefab.IsForGoal(goal, _isFullFormat)) {
                GoalUI goalUI = GameObject.Instantiate(goalUIPrefab);
                goalUI.Init(goal, _level);
                goalUI.InGoalBanner = this.InGoalBanner;
                return goalUI;
            }
        }
        return null;
    }

    public void ResetGoalUIs() {
        foreach(GoalUI goalUI in _goalUIs) {
            goalUI.ResetGoalUI();
        }
    }
}
