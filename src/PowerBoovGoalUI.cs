/*
 * Goal HUD widget for BoovPowerGoal goals. InitUI places a colour-specific explosion effect under
 * the widget, moves it to this object's layer and tunes it for the goal's power. It then activates
 * the child (Vertical, Horizontal, Bomb or X) that matches the power and tints that child's
 * sprites with the goal colour. Update sets the completion text and those sprites to half alpha
 * while the goal is Inactive and to full alpha otherwise. GetIconPosition reads the chosen child,
 * so it relies on InitUI having picked one.
 */
using UnityEngine;


public class PowerBoovGoalUI : GoalUI
{
	public GameObject Vertical;
	public GameObject Horizontal;
	public GameObject Bomb;
	public GameObject X;
	
	private GameObject _powerBoov;
	private tk2dSprite[] _icons;
	
    public override bool IsForGoal(GoalBase goalBase, bool isForTopHUDUI = true)
    {
        // Accepts any goal that is a BoovPowerGoal; the HUD flag plays no part.
        return (goalBase as BoovPowerGoal)!=null;
    }

    public override void InitUI()
    {
		string colorForVFX = Boov.GetColorNameForEffects((_goal as BoovPowerGoal).Color);
		FXHelper.Effect explodeFx = FXHelper.Instance.GetOrCreateEffect("BoovPower_" + colorForVFX);
		BoovCustomVFX boovCustomVFX = null;
		
		if (explodeFx!=null)
		{
			// The effect is reparented under this widget with identity rotation and unit scale, at
			// local z -1.
			explodeFx.CachedTransform.parent = CachedTransform;
			explodeFx.CachedTransform.localPosition = new Vector3(0, 0, -1);
			explodeFx.CachedTransform.localRotation = Quaternion.identity;
			explodeFx.CachedTransform.localScale = Vector3.one;
            boovCustomVFX = explodeFx.Fx.GetComponent<BoovCustomVFX>();
            // The true argument includes inactive children, so every part of the effect, including
            // ones switched on later, gets this widget's layer.
            Transform[] childrens = explodeFx.Fx.gameObject.GetComponentsInChildren<Transform>(true);

            if (childrens != null)
            {
                for (int i = 0; i < childrens.Length; ++i)
                {
                    childrens[i].gameObject.layer = gameObject.layer;
                }
            }

			if (boovCustomVFX!=null)
			{
                boovCustomVFX.SetVFXScale(30.0f);		
                boovCustomVFX.SetVFXDirection((_goal as BoovPowerGoal).BoovPower);      
                if ((_goal as BoovPowerGoal).BoovPower == Boov.Powers.Bomb)
                {
                    if (boovCustomVFX.DirectionnalGroup != null)
                    {
                        // Index 10 is read only when the array holds at least 11 entries, which
                        // keeps the access in range.
                        if (boovCustomVFX.DirectionnalGroup.Length >= 11)
                        {
                            GameObject VFX = boovCustomVFX.DirectionnalGroup[10]; // Bomb VFX is index 10 in the array
                            if (VFX != null)
                            {
                                childrens = VFX.GetComponentsInChildren<Transform>(true);
                                if (childrens != null)
                                {
                                    for (int i = 0; i < childrens.Length; ++i)
                                    {
                                        var pos = childrens[i].localPosition;
                                        // Only children with local z strictly between 0 and 0.275
                                        // move, and their x and y are reset too: a child at z 0.1
                                        // ends at (0, 0, -3), while one at z 0 or 0.3 stays put.
                                        if (pos.z < 0.275f)
                                        {
                                            if (childrens[i].localPosition.z > 0)
                                            {
                                                childrens[i].localPosition = new Vector3(0, 0, -3.0f);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }                
                }
			}
		}
		
		
        // Any power outside these four leaves _powerBoov null, so no icon is shown and _icons
        // stays null.
        switch((_goal as BoovPowerGoal).BoovPower)
        {
			case Boov.Powers.VerticalLane:
				_powerBoov = Vertical;	
				break;
			case Boov.Powers.HorizontalLane:
				_powerBoov = Horizontal;	
				break;
			case Boov.Powers.Bomb:
				_powerBoov = Bomb;	
				break;
			case Boov.Powers.XClear:
				_powerBoov = X;	
				break;
        }    				
		
		if(_powerBoov!=null)
		{
			_powerBoov.SetActive(true);
			_icons = _powerBoov.GetComponentsInChildren<tk2dSprite>();
			foreach(var icon in _icons)
			{
				icon.color = Boov.GetColorFromBoovColors((_goal as BoovPowerGoal).Color);
				// After tinting, sprites whose GameObject name begins with 'P' are hidden.
				if (icon.transform.name[0]=='P')
				{
					icon.gameObject.SetActive(false);
				}
			}
		}
		
		if(CompletionTextMesh!=null)
        {			
			CompletionTextMesh.text = SellariaLocalization.Instance.GetFormattedInt(_goal.GetCompletionValueForLevel(_level));
		}
    }

	protected override void Update()
	{
		base.Update();
		
		if (_goal==null)
		{
			return;
		}
		
		
		// The text alpha is checked first, so the text and icons are recoloured only when the text
		// alpha differs from the target, in effect once after each state change rather than every
		// frame.
		if (_currentState == GoalState.Inactive)
		{
			if(CompletionTextMesh.color.a!=0.5f)
			{
				CompletionTextMesh.color = new Color(CompletionTextMesh.color.r, CompletionTextMesh.color.g, CompletionTextMesh.color.b , 0.5f);
				foreach(var icon in _icons)
				{
					if(icon.color.a!=0.5f)
					{
						icon.color = new Color(icon.color.r, icon.color.g, icon.color.b , 0.5f);
					}
				}
			}
		}
		else if (_currentState != GoalState.Inactive)
		{
			if(CompletionTextMesh.color.a!=1.0f)
			{
				CompletionTextMesh.color = new Color(CompletionTextMesh.color.r, CompletionTextMesh.color.g, CompletionTextMesh.color.b , 1.0f);
				foreach(var icon in _icons)
				{
					if(icon.color.a!=1.0f)
					{
						icon.color = new Color(icon.color.r, icon.color.g, icon.color.b , 1.0f);
					}
				}
			}
		}
	}
	
	public override Vector3 GetIconPosition()
	{
		return _powerBoov.transform.position;
	}
}
