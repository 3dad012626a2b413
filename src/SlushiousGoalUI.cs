/*
 * Goal HUD widget for object-delivery ClearObstacles goals that use one of three slush icons,
 * shown with a clipped progress bar. Init resets the bar to empty and picks the bar colour and
 * icon sprite by slush type; InitUI may then replace the sprite with the goal's own icon name.
 * Each UpdateProgress works out the completed ratio and starts a coroutine that eases the bar's
 * clip toward it over about one second. A flag keeps only one animation running at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlushiousGoalUI : GoalUI
{
	public tk2dSprite Icon;
    public tk2dClippedSprite ProgressBarFill;
	
	private Renderer _cachedIconRenderer;
	public Renderer CachedIconRenderer { get {  if (_cachedIconRenderer == null){ _cachedIconRenderer = Icon.GetComponent<Renderer>(); } return _cachedIconRenderer;}}
	
	private Bounds _bounds;
    /// <summary>
    /// A zero x extent marks the bounds as not yet computed, so bounds whose width really is zero
    /// are computed again on every access.
    /// </summary>
    public Bounds CachedBounds { get { if (_bounds.extents.x == 0) { _bounds = BoundsHelper.GetRendererBoundsInChildren(CachedTransform, CachedTransform); } return _bounds; } }
	
	private float _ratio;
	private bool _updatingProgressBar;
	
	public override float GetWidth()
	{
        return CachedBounds.extents.x * 2.0f;
	}
	
	public override Vector3 GetIconPosition()
	{
		return Icon.transform.position;
	}
	
	public override float GetHeight()
	{
        // The bounds start from the icon's own bounds, so the height covers only the icon and text.
        Bounds bounds = CachedIconRenderer.bounds;
        bounds.Encapsulate(CachedCompletionTextMeshRenderer.bounds);
		return bounds.extents.y * 2.0f;
	}
	
	public override void Init(GoalBase goal, BaseLevel level)
	{
        // The bar's clip is reset to zero width before base.Init runs.
        ProgressBarFill.clipTopRight=new Vector2(0.0f , 1.0f);
        base.Init(goal, level);
        ClearObstacles goalClearObstacle = goal as ClearObstacles;
        // The cast relies on IsForGoal having accepted this goal; any other icon value leaves the
        // bar colour and sprite unchanged.
        switch(goalClearObstacle.ObjectDeliveryIcon)
        {
            case ClearObstacles.ObjectDeliveryIcons.PurpleSlush:
                // Colours are written as 0-255 channel values divided by 255.
                ProgressBarFill.color = new Color( 201.0f/255.0f, 15.0f/255.0f, 222.0f/255.0f);
                Icon.SetSprite("icon_SlushPurple");                
                break;
            case ClearObstacles.ObjectDeliveryIcons.OrangeSlush:
                ProgressBarFill.color = new Color( 255.0f/255.0f, 78.0f/255.0f, 27.0f/255.0f);
                Icon.SetSprite("icon_SlushOrange");
                break;
            case ClearObstacles.ObjectDeliveryIcons.GreenSlush:
                ProgressBarFill.color = new Color( 131.0f/255.0f, 211.0f/255.0f, 0.0f/255.0f);
                Icon.SetSprite("icon_SlushGreen");
                break;
        }
	}

    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true)
    {
        ClearObstacles clearObstacle = goalBase as ClearObstacles;

        if (clearObstacle == null)
        {
            return false;
        }

        return clearObstacle.Obstacle == ClearObstacles.ObstacleType.ObjectDelivery &&
               ( clearObstacle.ObjectDeliveryIcon == ClearObstacles.ObjectDeliveryIcons.GreenSlush ||
                 clearObstacle.ObjectDeliveryIcon == ClearObstacles.ObjectDeliveryIcons.OrangeSlush ||
                 clearObstacle.ObjectDeliveryIcon == ClearObstacles.ObjectDeliveryIcons.PurpleSlush
               );
    }

    public override void InitUI()
    {
        if (Icon != null)
        {
            string resultName = null;
           
            ClearObstacles clearObstacle = _goal as ClearObstacles;
            resultName = clearObstacle.GetIconName();
            
            if (resultName != null)
            {
                Icon.SetSprite(resultName);
            }
           
        }
    }

	protected override void UpdateProgress()
	{
		base.UpdateProgress();	
        
        // Example: 3 of 12 delivered gives 0.25. With a required value of zero, float division
        // yields infinity or NaN.
        _ratio = (float)_goal.GetCompletedValue() / (float)_goal.GetCompletionValueForLevel(_level);
		StartCoroutine(UpdateProgressBar());
	}
	
	public IEnumerator UpdateProgressBar()
    {
		// If an animation is already running the new one exits at once; the running loop reads
		// _ratio every frame, so it still ends up heading for the newest ratio.
		if (_updatingProgressBar)
		{
			yield break;
		}
		
		_updatingProgressBar = true;
		
        float oldRatio = ProgressBarFill.clipTopRight.x;
        // elapsedTime grows by frame time, so the bar nears the target after about one second; the
        // loop ends once elapsedTime passes 1, so the last value drawn may fall slightly short of
        // the target.
        for (float elapsedTime = 0; elapsedTime <= 1; elapsedTime+=Time.deltaTime)
        {
            float ratio = Mathf.Lerp(oldRatio, _ratio, elapsedTime);
            ProgressBarFill.clipTopRight=new Vector2(ratio , 1.0f);
            yield return null;
        }
        _updatingProgressBar = false;
    }
}
