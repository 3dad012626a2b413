/*
 * Drives the Tip special move. Activating it enters a dancing state, in which Update selects
 * batches of Boov from the level's assimilation list and tints each one to a neighbouring colour,
 * then hands the batches back in reverse, cycling between one and NumberOfIterations batches.
 * UseSpecialMove makes the tints permanent and plays one effect per Boov, while CancelSpecialMove
 * restores the original colours. OnStateChanged rebuilds the selection state each time dancing
 * starts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tip : Character 
{
	#region Constants
	public const int StateDancing = 2;
	#endregion Constants

    #region Attributes

	/// <summary>
	/// NumberOfIterations caps the batch count and BoovAmountIncrementation sets the Boov per
	/// batch. The wait before the next batch shrinks by DelayDecrementation on the way up and grows
	/// by it on the way down.
	/// </summary>
	[Header("Power Utilization")]
	public int NumberOfIterations = 0;
	public int BoovAmountIncrementation = 0;
	
	public float InitialDelayBetweenBoovs = 0;
	public float DelayDecrementation = 0;
	
    [Header("Level to level")]
	private float _timeSinceLastBoov;

	/// <summary>
	/// Candidates in order; _selectedBoovs is always a prefix of this list, grown and shrunk at its
	/// end.
	/// </summary>
	private List< Boov > _boovsAssimilationList;
	private List< Boov > _selectedBoovs;
	private List< FXHelper.Effect > _selectedBoovsEffects;
	
	private int _currentIteration;

	private float _currentDelayBetweenBoovs;
	
	/// <summary>
	/// +1 while adding batches, -1 while removing them; flips at NumberOfIterations and at 1.
	/// </summary>
	private int iterationIncrementation = 1;
    #endregion Attributes

    #region Delegates
	#region CallbackHelpers
	
	private System.Action _onCharacterReady = () => {};
	
	private System.Action _onSpecialAbilityUsed = () => {};
	
	#endregion
	#endregion

    #region Events
	#region Attached
	
	public event System.Action OnCharacterReady
	{
		add
		{
			_onCharacterReady += value;
		}

		remove
		{
			_onCharacterReady -= value;
		}
	}
	
	public event System.Action OnSpecialAbilityUsed
	{
		add
		{
			_onSpecialAbilityUsed += value;
		}
		
		remove
		{
			_onSpecialAbilityUsed -= value;
		}
	}
	#endregion
	#endregion
	
#region Properties
	public override string Id{
		get{
			return kTip;
		}
	}
	
	public override string SpecialMovePurchasableId{
		get{
			return "TipAbilityRefill";
		}
	}
#endregion Properties
	
    #region Initialization

    protected override void Awake()
    {
		base.Awake();
		
		GameHUD.Instance.SetPowerMoveText(SellariaLocalization.Instance.GetValue("TipPowerMove_Activated_Message"));
    }
    #endregion Initialization

    #region Core

    protected override void Update()
    {
        base.Update();
		
		switch( _currentState )
		{
			case StateDancing: 
                _timeSinceLastBoov += Time.deltaTime;
				
				// Example with 3 iterations, 2 Boov per batch, a delay of 1 and a decrement of
				// 0.2: dancing starts at iteration 1 with 2 Boov; after 1 s iteration 2 holds 4;
				// after 0.8 s iteration 3 holds 6 and the direction flips; after 1.6 s iteration 2
				// holds 4; after 0.8 s iteration 1 holds 2 and it flips up again.
				if( _timeSinceLastBoov >= _currentDelayBetweenBoovs )
				{
					// At the top iteration the step waits one extra second, so the largest
					// selection is held longer.
					if( _currentIteration != NumberOfIterations || _timeSinceLastBoov >= ( _currentDelayBetweenBoovs + 1f ) )
					{
						_currentIteration += iterationIncrementation;
						
						if( iterationIncrementation == 1 )
						{
							_currentDelayBetweenBoovs -= DelayDecrementation;
							
							AddBoovsToConversionList();
						}
						else
						{
							_currentDelayBetweenBoovs += DelayDecrementation;
							
							RemoveBoovsFromConversionList();
						}
						
						if( _currentIteration == NumberOfIterations )
						{
							iterationIncrementation = -1;
						}
						else if( _currentIteration == 1 )
						{
							iterationIncrementation = 1;
						}
						
						_timeSinceLastBoov = 0f;
					}
				}
				
                break;
		}
    }
    #endregion Core

    #region SpecialAbility
    #region SpecialAbilityActivation
	
	public override void UseSpecialMove()
	{
		base.UseSpecialMove();
		
		PlayReleased();

		_specialMoveActivated = false;
		
		SetState(StateNormal);

        _onSpecialAbilityUsed();

        SpecialAbilityUsed();
		
		// The colours become permanent here; the reset inside also empties the selection and
		// restores the delay.
		ConvertSelectedBoovsColors();
		
		GameHUD.Instance.SlidePowerupsToTheRight();
		
		DeactivateSpecialMove();
		
		PlayHappy();
	}
	
    #endregion SpecialAbilityActivation
	
    #region SpecialAbilityLogic
	
	protected override void OnStateChanged( int oldState, int newState )
	{
		base.OnStateChanged( oldState, newState );
		
		switch( newState )
		{
			case StateDancing:
				
                Animator.SetTrigger( "Trigger_TipActive" );
				
				GameHUD.Instance.SlidePowerupsToTheLeft();
				
				// Fetched anew on each activation.
				_boovsAssimilationList = LevelManager.Instance.GetBoovsAssimilationList();
			
                _selectedBoovs = new List< Boov >();
                _selectedBoovsEffects = new List< FXHelper.Effect >();
				
				_timeSinceLastBoov = 0f;
				
				_currentDelayBetweenBoovs = InitialDelayBetweenBoovs;

                _currentIteration = 1;
				iterationIncrementation = 1;
				
				// The first batch is selected at once; Update adds the next one after
				// InitialDelayBetweenBoovs.
				AddBoovsToConversionList();
				
				break;
		}
	}
	
	public override void CancelSpecialMove()
	{
        // Only the dancing phase can be cancelled; every selected Boov returns to its stored
        // colour.
        if( _currentState == StateDancing )
        {
            SetState(StateNormal);
			
			base.CancelSpecialMove();
			
			_specialMoveActivated = false;
			
			_selectedBoovsEffects.Clear();
			
			ResetSelectedBoovs();
        }
	}
    #endregion SpecialAbilityLogic

	
    #region SpecialAbilityHelpers
	
	protected override void ActivateSpecialMove()
	{
		base.ActivateSpecialMove();
		
		SetState(StateDancing);
		
		if(_onCharacterReady != null)
			_onCharacterReady();		
	}
	
	protected override void SpecialAbilityUsed()
	{
		base.SpecialAbilityUsed();
		AudioController.Play("sfx_tip_powerup");
	}
    #region BoovsManipulation
	
    private void AddBoovsToConversionList()
    {
		for( int i = 0; i < BoovAmountIncrementation; ++i )
		{
			AddBoovToConversionList();
		}
	}
	
	private void RemoveBoovsFromConversionList()
	{
		for( int i = BoovAmountIncrementation - 1; i >= 0; --i )
		{
			RemoveBoovFromConversionList();
		}
	}
	
	private void AddBoovToConversionList()
	{
		// Once all candidates are selected, further adds do nothing, so late batches may come up
		// short.
		if( _selectedBoovs.Count >= _boovsAssimilationList.Count )
		{
			return;
		}

		Boov boov = _boovsAssimilationList[ _selectedBoovs.Count ];
		
		ChangeToClosestColor( boov );

		_selectedBoovs.Add( boov );
	}

	private void RemoveBoovFromConversionList()
	{
		if( _selectedBoovs.Count == 0 )
		{
			return;
		}
		
		// Takes the most recently added Boov back out and restores its stored colour.
		Boov boov = _selectedBoovs[ _selectedBoovs.Count - 1 ];
		
		boov.SetHighlight( false );
		
		boov.Color = boov.GetOriginalColor();

		_selectedBoovs.RemoveAt( _selectedBoovs.Count - 1 );
	}
	
    #endregion BoovsManipulation
    #region BoovColors
	
	private void ResetSelectedBoovs()
	{
		// Restores each selected Boov's stored colour and redraws it; after
		// ConvertSelectedBoovsColors that stored colour is the new one, so nothing reverts.
		for( int i = 0; i < _selectedBoovs.Count; ++i )
		{
			Boov boov = _selectedBoovs[ i ];
			
			boov.SetHighlight( false );
			
			boov.Color = boov.GetOriginalColor();
			
			boov.UpdateColor();
		}
		
		_currentDelayBetweenBoovs = InitialDelayBetweenBoovs;
		
		_selectedBoovs.Clear();
	}
	
	private void ChangeToClosestColor( Boov boov )
	{
		// Uses the first neighbour, in LevelManager's order, that has a different non-rainbow
		// colour; if none qualifies, the Boov stays as it is but is still selected.
		List<Boov> neighbours = LevelManager.Instance.GetAllNeighbouringBoovs( boov );

		foreach( Boov nBoov in neighbours )
		{
			if( ( nBoov.Color != boov.Color ) && !nBoov.IsRainbow() )
			{
				boov.Color = nBoov.Color;
				boov.SetHighlight( true );
				
				break;
			}
		}
	}
	
	private void ConvertSelectedBoovsColors()
	{
		for( int i = _selectedBoovs.Count - 1; i >= 0; --i )
		{
			Boov boov = _selectedBoovs[ i ];
			
			boov.SetHighlight( false );
			
			// Storing the tint as the original lets it survive the ResetSelectedBoovs call below.
			boov.SetOriginalColor( boov.Color );
            
			string effectBoov = string.Empty;
			
            switch ( boov.Color )
			{
				case Boov.Colors.Purple:
                    effectBoov = "FX_TipTile_Purple";
					break;
                case Boov.Colors.Red:
                    effectBoov = "FX_TipTile_Red";
                    break;
                case Boov.Colors.Green:
                    effectBoov = "FX_TipTile_Green";
                    break;
                case Boov.Colors.Yellow:
                    effectBoov = "FX_TipTile_Yellow";
                    break;
                case Boov.Colors.Blue:
                    effectBoov = "FX_TipTile_Blue";
                    break;
                case Boov.Colors.Orange:
                    effectBoov = "FX_TipTile_Orange";
                    break;
                case Boov.Colors.Pink:
                    effectBoov = "FX_TipTile_Pink";
                    break;
			}
			
            FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect(effectBoov);
			
            // Spawned at the Boov's position shifted by -10 on z, using the effect's own rotation.
            FXHelper.Instance.PlayInstantEffect( effect, boov.CachedTransform.position - new Vector3( 0f, 0f, 10f ), effect.CachedTransform.rotation );
		}
		
		_selectedBoovsEffects.Clear();
		
		ResetSelectedBoovs();
	}
	
    #endregion BoovColors
    #endregion SpecialAbilityHelpers
    #endregion
	
    #region Animation
	protected override void SetNameHashes()
	{
		base.SetNameHashes();
		
		_specialAbilityOutState = Animator.StringToHash("SpecialAbility.SpecialAbility_Out");
		_specialAbilityCelebrationInState = Animator.StringToHash("SpecialAbility.SpecialAbility_Celebration_In");
		_specialAbilityCelebrationOutState = Animator.StringToHash("SpecialAbility.SpecialAbility_Celebration_Out");
	}
	
    #region AnimationHelpers
    private void PlayReleased()
    {
        Animator.SetTrigger("Trigger_ReleaseBall");
    }
    #endregion AnimationHelpers
    #region AnimationDefinitions
	/// <summary>
	/// Adds the three special-ability hashes filled in by SetNameHashes.
	/// </summary>
	protected override bool IsInSpecialMoveAnims( int currentAnimState )
	{
		return  base.IsInSpecialMoveAnims(currentAnimState) || 
				currentAnimState == _specialAbilityOutState || 
				currentAnimState == _specialAbilityCelebrationInState || 
				currentAnimState == _specialAbilityCelebrationOutState;
	}
	
	private int _specialAbilityOutState;
	private int _specialAbilityCelebrationInState;
	private int _specialAbilityCelebrationOutState;
	#endregion AnimationDefinitions
	#endregion Animation
}
