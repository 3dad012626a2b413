/*
 * Runs a scripted tutorial fight: on start it stops spawning and special moves, optionally plays a
 * tap-through narration, then lets the player drag a chain of same-colored neighbouring boovs.
 * When the player releases a chain of three or more, the chain's damage cascades into neighbouring
 * objects and the Gorg. Update drives a three-state machine: the Matching state fills
 * _selectedObjs and the Cascading state drains it one boov at a time. Recycle events close the
 * loop: each child boov loses its kinematic flag when recycled, and recycling the last chained
 * boov starts a delayed coroutine that restores spawning and ends the FTUE sequence.
 */
using UnityEngine;
using System.Collections.Generic;


public class GorgBattle : FTUEGameplaySequenceBase
{
    public enum State
    {
        Narrating,
        Matching,
        Cascading
    }

    /// <summary>
    /// Starts at Narrating, the enum's first value, so the narration path needs no explicit
    /// assignment; StartTutorial switches it to Matching.
    /// </summary>
    private State _currentState;
    /// <summary>
    /// The current chain in drag order; it survives release when long enough and is consumed from
    /// index 0 during Cascading.
    /// </summary>
    private List<Boov> _selectedObjs = new List<Boov>();
    private BoovCandidateFinder _boovCandidateFinder = new BoovCandidateFinder();

    private Boov _currentObj;
    /// <summary>
    /// Last boov added to the chain; used to tell whether the previous pick was a rainbow that
    /// should adopt the next pick's color.
    /// </summary>
    private Boov _latestSelected;

    private List<Boov> _boovs;

    /// <summary>
    /// A cascade step runs when more than _currentTimeBeforeCascade seconds have passed since
    /// _cascadeTimer; that delay is not assigned in this class and stays 0, so a step runs on each
    /// frame in which Time.time has advanced.
    /// </summary>
    private float _cascadeTimer;
    private float _currentTimeBeforeCascade;

    private Boov _lastBoovFoomped;

    /// <summary>
    /// -1 until narration begins; Update advances it from 0 once the character is ready, and from 1
    /// upward on each mouse release.
    /// </summary>
    private int _currentNarrationStep = -1;

    void Start()
    {
        LevelManager.Instance.PreventSpawning = true;
        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = true;

        // Only boovs under this object are tracked for candidate updates and get the recycle
        // handler.
        _boovs = new List<Boov>(gameObject.GetComponentsInChildren<Boov>());
        for (int i=0; i<_boovs.Count; i++)
        {
            _boovs[i].OnBoovRecycled += CleanKinematic;
        }

        // Narration runs only when the A/B feature is on and the current character is Oh;
        // otherwise matching starts at once.
        if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Narration) && LevelManager.Instance.CurrentCharacter is Oh)
        {
            SetNarrationStep(0);
        }
        else
        {
            StartTutorial();
        }
    }

    private void SetNarrationStep(int stepIndex)
    {
        switch (stepIndex)
        {
            case 0:
            {
                // Matching stays blocked until step 3, so drags during the narration banners do
                // nothing.
                LevelManager.Instance.PreventMatching = true;
                LevelManager.Instance.CurrentCharacter.ActivateNarration();

                break;
            }
            case 1:
            {
                LevelManager.Instance.CurrentCharacter.Animator.SetBool("Bool_Nervous", true);
                ShowNarrativeBanner(string.Empty, "Narration_Gorg_1".Localize());

                break;
            }
            case 2:
            {
                ShowNarrativeBanner(string.Empty, "Narration_Gorg_2".Localize()).ResetBackgroundColorOnDisable = false;

                break;
            }
            case 3:
            {
                HideNarrativeBanner();

                LevelManager.Instance.CurrentCharacter.Animator.SetBool("Bool_Nervous", false);
                LevelManager.Instance.CurrentCharacter.DeactivateNarration();
                LevelManager.Instance.PreventMatching = false;

                // Switches the state to Matching, so Update stops advancing narration steps.
                StartTutorial();

                break;
            }
        }
        _currentNarrationStep = stepIndex;
    }

    private void StartTutorial()
    {
        ShowGenericBanner(SellariaLocalization.Instance.GetValue("FTUE_GorgBattle"), SellariaLocalization.Instance.GetValue("FTUE_AttackTheGorgShipByMatchingNearTiles"));
        _currentState = State.Matching;
    }

    void Update()
    {
        switch (_currentState)
        {
            case State.Narrating:
            {
                // Step 0 waits on the character and later steps wait on a mouse release; each
                // advance goes through SetNarrationStep, and step 3 leaves this state.
                if ((_currentNarrationStep == 0 && LevelManager.Instance.CurrentCharacter.ReadyToNarrate) ||
                    (_currentNarrationStep >= 1 && Input.GetMouseButtonUp(0)))
                {
                    SetNarrationStep(_currentNarrationStep + 1);
                }

                break;
            }
            case State.Matching:
            {
                if (Input.GetMouseButton(0))
                {
                    Vector3 mousePosition = Input.mousePosition;
                    Vector3 touchWorldPosition = LevelManager.Instance.GameCamera.ScreenToWorldPoint(mousePosition);
                    // A zero-direction 2D raycast returns the collider under the touch point, if
                    // any.
                    RaycastHit2D raycastHit = Physics2D.Raycast(touchWorldPosition, Vector2.zero);

                    Boov objDragged = null;
                    if (raycastHit.collider != null)
                    {
                        objDragged = raycastHit.collider.gameObject.GetComponent<Boov>();
                    }
                    if (objDragged != null)
                    {
                        _currentObj = objDragged;

                        if (TutorialUtils.IsNew(_currentObj, _selectedObjs))     // If this boov is not already selected
                        {
                            // A boov joins the chain if it is not already in it and either starts
                            // the chain or neighbours a selected boov whose color it matches;
                            // among those, only kinematic boovs are taken.
                            if (_selectedObjs.Count == 0 || TutorialUtils.GetNeighbourMatchingColor(_currentObj, _selectedObjs) != null)
                            {
                                if (_currentObj.CachedRigidBody.isKinematic)
                                {
                                    _selectedObjs.Add(_currentObj);
                                    _currentObj.SetHighlight(true);
                                    _currentObj.SetAlpha(1f);

                                    // If the previous pick was a rainbow, every rainbow in the
                                    // chain takes this pick's color, e.g. rainbow then red makes
                                    // the rainbow red, so later neighbour checks compare against
                                    // red.
                                    if (_latestSelected != null && _latestSelected.Color == Boov.Colors.Rainbow)
                                    {
                                        for (int i=0; i<_selectedObjs.Count; i++)
                                        {
                                            if (_selectedObjs[i].Color == Boov.Colors.Rainbow)
                                            {
                                                _selectedObjs[i].Color = _currentObj.Color;
                                            }
                                        }
                                    }
                                    _latestSelected = _currentObj;

                                    // Picks a selection clip by chain length, clamped to 1-30 and
                                    // zero-padded: 3 gives sfx_selection_03, and 45 gives
                                    // sfx_selection_30.
                                    AudioController.Play("sfx_selection_" + Mathf.Clamp(_selectedObjs.Count, 1, 30).ToString("00"));

                                    _boovCandidateFinder.UpdateRotatingCandidates<Boov>(_boovs, _selectedObjs);
                                }
                            }
                        }
                    }

                    // Runs every frame the button is held, even when nothing new was picked, with
                    // the third argument false.
                    _boovCandidateFinder.UpdateRotatingCandidates<Boov>(_boovs, _selectedObjs, false);
                }

                if (Input.GetMouseButtonUp(0))
                {
                    // Three or more boovs keep the chain for the cascade; shorter chains are
                    // unhighlighted, reset and emptied.
                    if (_selectedObjs.Count > 2)
                    {
                        _currentState = State.Cascading;

                        if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.Narration) && LevelManager.Instance.CurrentCharacter is Oh)
                        {
                            // SetNarrationStep has no case for step 4, so this call only advances
                            // the counter.
                            SetNarrationStep(_currentNarrationStep + 1);
                        }

                        LevelManager.Instance.CurrentCharacter.PlayExcited();
                        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("21_hit_the_gorg_ship"));
                    }
                    else
                    {
                        TutorialUtils.ClearSelectedObjects(ref _selectedObjs, ref _latestSelected);
                    }
                    _latestSelected = null;
                    _currentObj = null;

                    _boovCandidateFinder.UpdateRotatingCandidates<Boov>(_boovs, _selectedObjs);
                }
                break;
            }
            case State.Cascading:
            {
                if (Time.time - _cascadeTimer > _currentTimeBeforeCascade)
                {
                    _cascadeTimer = Time.time;

                    // Each step takes the chain head: it takes match damage, its neighbours are
                    // hit, and then it is removed.
                    if (_selectedObjs.Count > 0)
                    {
                        if (_selectedObjs[0] != null)
                        {
                            _selectedObjs[0].CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.Match, this), 1f);
                        }

                        // When only the head remains, its recycle event ends the tutorial; the
                        // handler is added once because the list is empty on the next step.
                        if (_selectedObjs.Count == 1)
                        {
                            _lastBoovFoomped = _selectedObjs[0];
                            _lastBoovFoomped.OnBoovRecycled += EndTutorial;
                        }

                        // For each level object, the inner loop stops at the first chain boov it
                        // neighbours, so an object is hit at most once per step even beside
                        // several chain boovs.
                        for (int i=0; i < LevelManager.Instance.Objects.Count; i++)
                        {
                            for (int j=0; j < _selectedObjs.Count; j++)
                            {
                                if (LevelManager.Instance.IsNeighbour(LevelManager.Instance.Objects[i], _selectedObjs[j]))
                                {
                                    if (LevelManager.Instance.Objects[i].CachedDamageable != null)
                                    {
                                        // A Gorg with HP left is attacked by every boov still in
                                        // the chain; other damageable neighbours take side-match
                                        // damage equal to the remaining chain length, e.g. 5, then
                                        // 4, then 3 as the head is removed.
                                        if (LevelManager.Instance.Objects[i] is Gorg)
                                        {
                                            if (LevelManager.Instance.Objects[i].CachedDamageable.HP > 0)
                                            {
                                                for (int k=0; k<_selectedObjs.Count; k++)
                                                {
                                                    _selectedObjs[k].AttackGorg(LevelManager.Instance.Objects[i] as Gorg);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LevelManager.Instance.Objects[i].CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.SideMatch, this), _selectedObjs.Count);
                                        }
                                    }
                                    // The break sits outside the damageable check, so a
                                    // non-damageable neighbour also ends the inner search.
                                    break;
                                }
                            }
                        }

                        _selectedObjs.RemoveAt(0);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Waits one second after the last chain boov is recycled, then hides banners, undoes Start's
    /// spawning and special-move locks, and ends the FTUE sequence.
    /// </summary>
    private System.Collections.IEnumerator CouroutineEndTutorial()
    {
        yield return new WaitForSeconds(1f);

        BannerManager.Instance.HideAllBanners();

        LevelManager.Instance.PreventSpawning = false;
        LevelManager.Instance.CurrentCharacter.SpecialMoveActivationDisabled = false;
        LevelManager.Instance.EndFTUESequence();
    }

    private void CleanKinematic(Boov boov)
    {
        // Unsubscribes itself so it runs once per boov; after this the boov is no longer
        // kinematic, which the Matching check requires for selection.
        boov.OnBoovRecycled -= CleanKinematic;

        boov.CachedRigidBody.isKinematic = false;
    }

    private void EndTutorial(Boov boov)
    {
        // Removes itself before starting the coroutine, so a repeat recycle of the same boov
        // cannot start it twice.
        boov.OnBoovRecycled -= EndTutorial;

        StartCoroutine(CouroutineEndTutorial());
    }
}
