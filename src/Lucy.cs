/*
 * Drives one playable character whose special move has a dancing phase followed by a release.
 * Activating the move switches to the dancing state, which gathers eligible boovs from the board.
 * Every BoovSelectionSwitchDelay seconds it rerolls which of them are highlighted, and Update
 * fades the highlighted ones between rerolls. Using the move restores every candidate's material
 * and color, grants one random unlocked power-up, forces a board reshuffle and returns to the
 * normal state. Cancelling while dancing restores the boovs the same way but gives none of the
 * rewards.
 */
using UnityEngine;

using System;

using System.Collections.Generic;

public class Lucy : Character
{
	// Events
    public event Action OnCharacterReady = delegate {};
    /// <summary>
    /// Has no default handler, so it is null-checked before being raised.
    /// </summary>
    public event Action OnSpecialAbilityUsed;
    
    // Properties
    public float BoovSelectionSwitchDelay = 0.5f;
    /// <summary>
    /// Chance in 0..1 that each candidate is highlighted on a reroll; 0.5 highlights about half the
    /// candidates.
    /// </summary>
    public float BoovSelectionHighlightPercentage = 0.5f;
    public float ObjectiveCompletionPercentage = 0.1f;
	
	// Overrides
    public override string Id { get { return kLucy; } }
    public override string SpecialMovePurchasableId { get { return "LucyAbilityRefill"; } }
    
    /// <summary>
    /// Value passed to SetState for the dancing phase; the switches in Update and OnStateChanged
    /// key on it.
    /// </summary>
    public const int StateDancing = 2;
    
    // State
    private List<Boov> _boovsToSelect;
    /// <summary>
    /// Boovs highlighted on the latest reroll; only these are faded by Update.
    /// </summary>
    private List<Boov> _boovsToFade = new List<Boov>();
    private float _lastBoovSwitchTime;
    /// <summary>
    /// Shared material taken from the first candidate and used to restore boovs after highlighting.
    /// </summary>
    private Material _boovMaterial;
    /// <summary>
    /// Animator hash of the special ability out state, checked by IsInSpecialMoveAnims.
    /// </summary>
    private int _specialAbilityOutState;
    
    #region Unity Methods
    protected override void Awake()
    {
        base.Awake();
        GameHUD.Instance.SetPowerMoveText(SellariaLocalization.Instance.GetValue("LucyPowerMove_Activated_Message"));
	}
    
    protected override void Update()
    {
        base.Update();
        
        switch (_currentState)
        {
            case Lucy.StateDancing:
                // HighlightBoovs sets a highlighted boov's alpha to 0, but the next frame sets it
                // back near 1, so each highlight fades from opaque to clear over one delay.
                // Example: with a delay of 0.5, at 0.2 seconds the alpha is 1 - 0.2/0.5 = 0.6; at
                // 0.5 seconds or more a reroll happens and the timer resets.
                float timeSinceSwitch = Time.time - _lastBoovSwitchTime;
                if (timeSinceSwitch >= this.BoovSelectionSwitchDelay)
                {
                    this.HighlightBoovs();
                }
                else
                {
                    for (int i = 0; i < _boovsToFade.Count; ++i)
                    {
                        _boovsToFade[i].CachedSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - timeSinceSwitch / this.BoovSelectionSwitchDelay);
                    }
                }
                break;
        }
    }
    #endregion
    
    #region Virtual Methods
        public override void UseSpecialMove()
    {
        base.UseSpecialMove();

        // Restores every candidate's material and full alpha before the rewards and the reshuffle
        // are applied.
        RemoveBoovHighlight();
        PlayReleased();

        _specialMoveActivated = false;
        SetState(StateNormal);
        SpecialAbilityUsed();
        
        AudioController.Play("sfx_lucy_powerup");
        
        GivePowerUp();
        
        if (this.OnSpecialAbilityUsed != null)
        {
            this.OnSpecialAbilityUsed();
        }
		
		LevelManager.Instance.ForceReshuffle();
        GameHUD.Instance.SlidePowerupsToTheRight();
        this.DeactivateSpecialMove();

        PlayHappy();
    }

    void GivePowerUp()
    {
        // Only the three power-ups checked below can be chosen, and only when unlocked; if none
        // are unlocked nothing is granted. Random.Range with int arguments excludes the maximum,
        // so the index always falls inside the list; with two unlocked, each has a 1 in 2 chance.
        List<string> powerUpIds = new List<string>();
        
        if (HomePlayerProfile.Powerup.IsPowerUpUnlocked(Rainbowfy.Id)) powerUpIds.Add(Rainbowfy.Id);
        if (HomePlayerProfile.Powerup.IsPowerUpUnlocked(CrossClear.Id)) powerUpIds.Add(CrossClear.Id);
        if (HomePlayerProfile.Powerup.IsPowerUpUnlocked(MagneticPowerup.Id)) powerUpIds.Add(MagneticPowerup.Id);
        
        if (powerUpIds.Count > 0)
        {
            LevelManager.Instance.IncrementEphemeralPowerUpCount(powerUpIds[UnityEngine.Random.Range(0, powerUpIds.Count)], 1);
        }
    }
    
	protected override string GetGameEndTriggerName(bool pass, LevelManager.WinAnimationLength length)
	{
        // A failed level always uses the begging trigger. A pass maps each known length to its
        // trigger, and any other length returns an empty string.
        if (!pass)
        {
            return "Trigger_Begging";
        }
        
        switch (length)
        {
            case LevelManager.WinAnimationLength.Long:
                return "Trigger_LevelPass_Long";
            case LevelManager.WinAnimationLength.Medium:
                return "Trigger_LevelPass_Medium";
            case LevelManager.WinAnimationLength.Short:
                return "Trigger_LevelPass_Short";
        }
        
        return string.Empty;
	}
    
    protected override void OnStateChanged(int oldState, int newState)
    {
        switch (newState)
        {
            case Lucy.StateDancing:
                Animator.SetTrigger("Trigger_LucyActive");
                GameHUD.Instance.SlidePowerupsToTheLeft();
                
                // The candidate list is rebuilt on every entry to the dancing state so it
                // matches the current board.
                List<LevelObject> objects = LevelManager.Instance.Objects;
                _boovsToSelect = new List<Boov>();
                for (int i = 0; i < objects.Count; ++i)
                {
                    // Objects that are not boovs cast to null and are skipped. Babies, mystery
                    // boxes, unfoompable boovs and boovs in a cluster are skipped too.
                    Boov boov = objects[i] as Boov;
                    
                    if (boov != null &&
                        !(boov is BoovBaby) &&
                        !(boov is MysteryBox) &&
                        !(boov is UnfoompableBoov) &&
                        !boov.IsInCluster)
                    {
                        _boovsToSelect.Add(boov);
                    }
                }
                
                HighlightBoovs();
                break;
        }
    }
    #endregion
    #region Boov Color Quest
    void HighlightBoovs()
    {
        _boovsToFade.Clear();
        
        // The material is cached once, from the first candidate of the first dancing state, and
        // reused to restore boovs from then on; with no candidates it stays unset.
        if (_boovMaterial == null && _boovsToSelect.Count > 0)
        {   // Cache the material for resetting the boov
            _boovMaterial = _boovsToSelect[0].CachedSpriteRenderer.sharedMaterial;
        }
        
        for (int i = 0; i < _boovsToSelect.Count; ++i)
        {
            Boov boov = _boovsToSelect[i];
            // Each candidate is rolled on its own, so the number highlighted varies per reroll and
            // can be none or all of them.
            if (UnityEngine.Random.Range(0f, 1f) < this.BoovSelectionHighlightPercentage)
            {   // If this boov should be highlighted
                boov.CachedSpriteRenderer.sharedMaterial = LevelManager.Instance.GorgReshuffleMaterial;
                boov.CachedSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                _boovsToFade.Add(boov);
            }
            else
            {   // Unhighlight the boov
                boov.CachedSpriteRenderer.sharedMaterial = _boovMaterial;
                boov.CachedSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
        }
        
        // Resetting the timer here starts the next fade window for Update.
        _lastBoovSwitchTime = Time.time;
    }
    
    void RemoveBoovHighlight()
    {
        // Restores every candidate, highlighted or not, to the cached material and full alpha.
        for (int i = 0; i < _boovsToSelect.Count; ++i)
        {
            Boov boov = _boovsToSelect[i];
            boov.CachedSpriteRenderer.sharedMaterial = _boovMaterial;
            boov.CachedSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
    }
    #endregion
    
    public override void CancelSpecialMove()
    {
        // Acts only while dancing; in any other state the call does nothing, not even the base
        // cancel.
        if (_currentState == Lucy.StateDancing)
        {
            SetState(StateNormal);
            RemoveBoovHighlight();
            
            base.CancelSpecialMove();
            _specialMoveActivated = false;
        }
    }
    
    protected override void ActivateSpecialMove()
    {
        base.ActivateSpecialMove();
        SetState(Lucy.StateDancing);
        
        if (this.OnCharacterReady != null)
            this.OnCharacterReady();
    }
    
    protected override void SetNameHashes()
    {
        base.SetNameHashes();

        _specialAbilityOutState = Animator.StringToHash("SpecialAbility.SpecialAbility_Out");
        // _specialAbilityCancelState is not declared in this class, so this assigns the inherited
        // field alongside this class's out-state hash.
        _specialAbilityCancelState = Animator.StringToHash("SpecialAbility.SpecialAbility_Cancel");
    }
    
    void PlayReleased()
    {
        Animator.SetTrigger("Trigger_Released");
    }
    
    protected override bool IsInSpecialMoveAnims(int currentAnimState)
    {
        // Extends the base check so the special ability out state also counts as part of the
        // special move.
        return base.IsInSpecialMoveAnims(currentAnimState) ||
               currentAnimState == _specialAbilityOutState;
    }
}
