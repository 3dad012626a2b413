/*
 * Gives a Boov character a mood that follows its animation. After the base setup, Awake hands
 * GetWantedMood to the required BoovMoodManager as a callback, and SetNameHashes caches the state
 * hashes that callback compares against. Poke animations are allowed only while the mood manager
 * reports Normal, and Reset clears the mood manager along with the base state.
 */
using UnityEngine;

[RequireComponent(typeof(BoovMoodManager))]
public abstract class BoovCharacter : Character {

    public BoovMoodManager MoodManager;
    public SkinnedMeshRenderer SkinnedMeshRenderer;

    protected int _excitedState;
    protected int _pokeHeadState;
    protected int _pokeBellyState;
    protected int _victoryStateShort;
    protected int _victoryStateMedium;
    protected int _victoryStateLong;
    protected int _nervousInState;
    protected int _nervousState;

    protected override void Awake() {
        base.Awake();
        // Falls back to the sibling component when none was assigned in the Inspector;
        // RequireComponent guarantees one exists.
        if (MoodManager == null) {
            MoodManager = GetComponent<BoovMoodManager>();
        }
        // Must run after the manager is found, since from here on the manager can call back into
        // GetWantedMood.
        MoodManager.GetWantedMood = GetWantedMood;
    }

    public override void Reset() {
        base.Reset();
        MoodManager.Reset();
    }

    protected override void SetNameHashes() {
        base.SetNameHashes();

        // Hashes use the layer-dot-state path and are compared with the current state's nameHash,
        // so renaming a layer or state in the controller silently stops the matching mood.
        _excitedState = Animator.StringToHash("REACTIONS.Excited");
        _victoryStateShort = Animator.StringToHash("WIN.Victory_Short");
        _victoryStateMedium = Animator.StringToHash("WIN.Victory_Medium");
        _victoryStateLong = Animator.StringToHash("WIN.Victory_Long");
        _nervousInState = Animator.StringToHash("NERVOUS.Nervous_In");
        _nervousState = Animator.StringToHash("NERVOUS.Nervous_Loop");

        _pokeHeadState = Animator.StringToHash("RANDOM.Poke_Head");
        _pokeBellyState = Animator.StringToHash("RANDOM.Poke_Belly");
    }

    protected virtual BoovMoodManager.BoovMoodInfo GetWantedMood() {
        BoovMoodManager.BoovMoodInfo wantedMood = new BoovMoodManager.BoovMoodInfo();
        wantedMood.Mood = BoovMoodManager.BoovMoods.Normal;

        // Only layer 0 is read, the first matching group wins, and any unlisted state yields
        // Normal; in WIN.Victory_Medium, for example, the result is Orange.
        int currentStateNameHash = Animator.GetCurrentAnimatorStateInfo(0).nameHash;
        if (currentStateNameHash == _excitedState 
            || currentStateNameHash == _victoryStateShort 
            || currentStateNameHash == _victoryStateMedium
            || currentStateNameHash == _victoryStateLong) {              
                wantedMood.Mood = BoovMoodManager.BoovMoods.Orange;
        } else if(currentStateNameHash == _failInState
            || currentStateNameHash == _failLoopState)
        {
            wantedMood.Mood = BoovMoodManager.BoovMoods.Blue;
        }
        else if (currentStateNameHash == _nervousInState
            || currentStateNameHash == _nervousState)
        {
            wantedMood.Mood = BoovMoodManager.BoovMoods.Yellow;
        }
        else if (currentStateNameHash == _pokeHeadState
            || currentStateNameHash == _pokeBellyState)
        {
            wantedMood.Mood = BoovMoodManager.BoovMoods.Red;
        }

        return wantedMood;
    }

    protected override bool CanPlayPokeAnim() {
        return base.CanPlayPokeAnim()
            && MoodManager.CurrentMood == BoovMoodManager.BoovMoods.Normal;
    }
}
