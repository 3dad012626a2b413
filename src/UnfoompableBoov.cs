/*
 * A Boov variant that survives being foomped. When Dies is set it completes its foomp after Hp
 * hits; otherwise each hit resets it to its normal state and may switch it to a new random color
 * every TurnsBeforeColorChange hits. Gorg interactions and the base foomped handling are empty
 * overrides, and powers and their visuals are disabled unless AllowPowers is set. Colors come from
 * the level's list through a shuffled stack, so each entry is drawn once per round and a round
 * never opens with the current color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnfoompableBoov : Boov 
{
	public bool Dies;
	public int Hp;

    public bool ChangeColor;
    public int TurnsBeforeColorChange;
    private int _turnsSinceLastColorChange;
    private List<Colors> _colors;
    private List<Colors> _colorsRandomStack;

    /// <summary>
    /// Invoked after base.Foomp each time Foomp runs.
    /// </summary>
    public Action OnHitCallBack;
    /// <summary>
    /// Receives this Boov after base.CompleteFoomp once its Hp runs out.
    /// </summary>
    public Action<UnfoompableBoov> OnDestroyCallBack;

    public bool AllowPowers;
    public bool RandomColor = true;

    protected override void Awake()
    {
        // The color is picked before base.Awake runs, and only when a LevelManager exists to
        // supply the level colors.
        if(RandomColor && LevelManager.Instance != null)
        {
            Color = GetRandomBoovColor(Colors.None);
        }
        base.Awake();
    }

    /// <summary>
    /// Event called when the active foomp has actually hit this boov 
    /// </summary>
    public override void Foomp()
    {
        base.Foomp();
        if(OnHitCallBack != null)
        {
            OnHitCallBack();
        }
    }

    protected override void CompleteFoomp()
    {
        if(!AllowPowers)
        {
            NextPower = Powers.None;
            Power = Powers.None;
        }

	    // Hp is decremented only when Dies is set, because && stops evaluation otherwise; with Hp
	    // 3 the Boov survives two hits and the third one completes the foomp.
	    if(Dies && --Hp <= 0)
	    {
			// A pending power is applied before the base completion, unless it was cleared above
			// because powers are disallowed.
			if(NextPower != Powers.None)
			{
				Power = NextPower;
				UsePower();
				NextPower = Powers.None;
			}

			base.CompleteFoomp();
			if(OnDestroyCallBack != null)
			{
				OnDestroyCallBack(this);
			}
	    }
	    else
	    {
		    // Survived hit: damage, state, effects and power visuals are reset so the Boov can be
		    // hit again.
		    SetHighlight(false);
            CachedDamageable.Reset();
            SetState(StateNormal);
            EffectStop();
            UpdateCurrentPowerVisual();
            UpdateSelectingPowerVisual();
            // The effect is skipped only when powers are allowed, no power is held and a next
            // power is pending.
            if(!AllowPowers || Power != Powers.None || NextPower == Powers.None)
            {
                EffectPowerTileCreationStart("BoovTile_SpecialCreation", null);
            }

            // change color
            if(ChangeColor)
            {
                // Counts survived hits; with TurnsBeforeColorChange 2 the color changes on every
                // second survived hit.
                if(++_turnsSinceLastColorChange >= TurnsBeforeColorChange)
                {
                    _turnsSinceLastColorChange = 0;
                    SetOriginalColor(GetRandomBoovColor(Color));
                    PlayColorChangeVFX();
                }
            }
	    }
    }

    private void GetColors()
    {
        _colors = LevelManager.Instance.Level.GetColors();
    }

    private Colors GetRandomBoovColor(Colors lastColor)
    {
        if(_colors == null)
        {
            GetColors();
        }
        // With one color or none, this keeps the current color if set, else returns the only
        // color, else Green.
        if(_colors.Count <= 1)
        {
            return lastColor != Colors.None ? lastColor : _colors.Count > 0 ? _colors[0] : Colors.Green;
        }

        Colors color = Colors.Green;
        if(_colorsRandomStack == null)
        {
            _colorsRandomStack = new List<Colors>();
        }

        // An empty stack is refilled with a shuffled copy of the level colors. The shuffle is
        // repeated while its first color equals lastColor, so a new round cannot open with the
        // current color.
        if(_colorsRandomStack.Count == 0)
        {
            if(_colors.Count > 0)
            {
                do
                {
                    _colorsRandomStack = new List<Colors>(_colors);

                    // Fisher-Yates shuffle
                    int n = _colorsRandomStack.Count;
                    while(n > 1) 
                    {
                        n--;
                        // Random.Range with int arguments excludes the upper bound, so n + 1 lets
                        // k equal n.
                        int k = UnityEngine.Random.Range(0, n + 1);
                        Colors value = _colorsRandomStack[k];
                        _colorsRandomStack[k] = _colorsRandomStack[n];
                        _colorsRandomStack[n] = value;
                    }
                }
                while(_colorsRandomStack[0] == lastColor && lastColor != Colors.None);
            }
        }

        if(_colorsRandomStack.Count > 0)
        {
            // Colors are taken from the front and removed, so a round lasts as many draws as the
            // list has entries.
            color = _colorsRandomStack[0];
            _colorsRandomStack.RemoveAt(0);
        }

        return color;
    }

    private void PlayColorChangeVFX()
    {
        string vfxName = string.Empty;
        switch(Color)
        {
            case Colors.Purple:
            vfxName = "FX_TipTile_Purple";
            break;
            case Colors.Red:
            vfxName = "FX_TipTile_Red";
            break;
            case Colors.Green:
            vfxName = "FX_TipTile_Green";
            break;
            case Colors.Yellow:
            vfxName = "FX_TipTile_Yellow";
            break;
            case Colors.Blue:
            vfxName = "FX_TipTile_Blue";
            break;
            case Colors.Orange:
            vfxName = "FX_TipTile_Orange";
            break;
            case Colors.Pink:
            vfxName = "FX_TipTile_Pink";
            break;
        }

        FXHelper.Effect fx = FXHelper.Instance.GetOrCreateEffect(vfxName);
        // The effect is parented to this Boov so it follows it, and played 10 units lower on z
        // than the Boov.
        fx.CachedTransform.parent = CachedTransform;
        FXHelper.Instance.PlayInstantEffect(fx, CachedTransform.position - new Vector3(0, 0, 10), CachedTransform.rotation);
    }

    #region overrides
    /// <summary>
    /// Empty override: the base implementation is not called for this type.
    /// </summary>
    protected override void BoovFoomped()
    {

    }

    public override void AttackGorg(Gorg gorg)
    {
    }

    public override void FeedGorg(Gorg gorg)
    {
    }

    public override void UpdatePowerCreationVisual()
    {
        if(AllowPowers)
        {
            base.UpdatePowerCreationVisual();
        }
    }

    /// <summary>
    /// Without AllowPowers this and the two methods below return empty arrays, so callers receive
    /// no power effect entries.
    /// </summary>
    protected override Boov.PowerEffectInfo[] GetPowerEffects(Boov.Powers PowerParam)
    {
        if(AllowPowers)
        {
            return base.GetPowerEffects(PowerParam);
        }
        else
        {
            return new Boov.PowerEffectInfo[0];
        }
    }

    protected override Boov.PowerEffectInfo[] GetSelectingPowerEffects(Boov.Powers PowerParam)
    {
        if(AllowPowers)
        {
            return base.GetSelectingPowerEffects(PowerParam);
        }
        else
        {
            return new PowerEffectInfo[0];
        }
    }

    protected override Boov.PowerEffectInfo[] GetRainbowEffects()
    {
        if(AllowPowers)
        {
            return base.GetRainbowEffects();
        }
        else
        {
            return new Boov.PowerEffectInfo[0];
        }
    }
    #endregion

}
