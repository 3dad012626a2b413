/*
 * Drives a virus source on a Gorg or BoovirusSource that switches between awake and asleep. It
 * starts awake. Damage puts it to sleep, which resets a turn counter and arms a spread of Infected
 * components to neighbouring boovs, done at once for a Gorg and otherwise on the next played move.
 * Each played move counts a turn, and Update wakes the source once the count reaches
 * GetAwakeAfterXTurns. Update also plays a short shake on a BoovirusSource.
 */
using UnityEngine;
using System.Linq;

public class VirusSource : MonoBehaviour {
    public System.Action OnAwake;
    public System.Action OnAsleep;
    private enum State { Asleep, Awake };
    public int GetAwakeAfterXTurns;
    public int GiveVirusToXSurroundingBoov;
    public int InfectedWillGiveVirusToXSurroundingBoov;
    private State _currentState;
    private int _turnCounter;
    private bool _canSpreadVirus;
    FXHelper.Effect _vfxAwake;
    BoovirusFX _vfx;
    LevelObject _levelObject;
    Vector3 _shakingOriginalPosition;
    float _shakingIntensity;
    float _shakingDecay;

    void Awake() {
        _levelObject = gameObject.GetComponent<LevelObject>();
        _levelObject.CachedDamageable.OnDamaged += OnDamaged;
        LevelManager.Instance.OnMovePlayed += OnMovePlayed;

        if (_levelObject is Gorg) {
            _vfxAwake = FXHelper.Instance.GetOrCreateEffect("FX_VirusSourceGorg");
            _vfxAwake.CachedTransform.parent = (_levelObject as Gorg).Body.transform;
            _vfxAwake.CachedTransform.localPosition = new Vector3(1f, 26f);
        } else if (_levelObject is BoovirusSource) {
            _vfxAwake = FXHelper.Instance.GetOrCreateEffect("FX_VirusOnSourceActivated");
            _vfxAwake.CachedTransform.parent = _levelObject.CachedTransform;
            _vfxAwake.CachedTransform.localPosition = new Vector3(0f, 0f);
        }
        _vfxAwake.Fx.Play();
        _vfx = _vfxAwake.CachedGameObject.GetComponent<BoovirusFX>();

        // The rest position is the start position scaled by 1/100, so (200, 300, 0) becomes (2, 3,
        // 0). Update writes it back to a BoovirusSource every frame.
        _shakingOriginalPosition = _levelObject.CachedTransform.position / 100f;

        // _currentState starts at its default, Asleep, so this call runs the Asleep-to-Awake
        // branch: effect activation, shake, sound and OnAwake.
        SetState(State.Awake);
    }

    void OnDestroy() {
        if (_levelObject.CachedDamageable != null) _levelObject.CachedDamageable.OnDamaged -= OnDamaged;
        if (LevelManager.Instance != null) LevelManager.Instance.OnMovePlayed -= OnMovePlayed;
    }

    void Update() {
        // This runs every frame once the count is reached, but OnStateChange only acts on a real
        // Asleep-to-Awake change. With GetAwakeAfterXTurns at 3, the source wakes after the third
        // move following the damage.
        if (_turnCounter >= GetAwakeAfterXTurns) {
            SetState(State.Awake);
        }
        if (_levelObject is BoovirusSource) {
            if (_shakingIntensity > 0) {
                // insideUnitSphere times the intensity gives an offset no longer than the
                // intensity. At 0.08 with a decay of 0.01 per frame, the shake lasts about eight
                // frames.
                _levelObject.CachedTransform.position = _shakingOriginalPosition + (Random.insideUnitSphere * _shakingIntensity);
                _shakingIntensity -= _shakingDecay;
                if (_shakingIntensity <= 0)  _levelObject.CachedTransform.position = _shakingOriginalPosition;
            } else {
                _levelObject.CachedTransform.position = _shakingOriginalPosition;
            }
        } 
    }

    private void Shake(float intensity, float decay) {
        _shakingIntensity = intensity;
        _shakingDecay = decay;
    }

    private void OnDamaged(Damageable.DamageContext context, int oldHP, int currentHP) {
        if (_levelObject is BoovirusSource)
            _levelObject.CachedDamageable.Reset(); //immortal 
        // Only an awake source reacts, so hits while asleep leave the counter untouched.
        if (_currentState == State.Awake)
            SetState(State.Asleep);
    }

    private void SetState(State newState) {
        var oldState = _currentState;
        _currentState = newState;
        OnStateChange(oldState, _currentState);
    }

    private void OnStateChange(State oldState, State newState) {
        switch(newState) {
            case State.Asleep:
                if (oldState == State.Awake) {
                    // Zeroing the counter starts the wait for GetAwakeAfterXTurns moves, and the
                    // flag allows one successful spread.
                    _turnCounter = 0;
                    _canSpreadVirus = true;
                    _vfx.ExpandVirus();
                    if (_levelObject is Gorg) {
                        SpreadVirus();
                    }
                    if (OnAsleep != null) {
                        OnAsleep();
                    }
                }
                break;
            case State.Awake:
                if (oldState == State.Asleep) {
                    _vfx.ActivateVirus();
                    Shake(0.08f, 0.01f);
                    AudioController.Play("sfx_virus_source");
                    if (OnAwake != null) {
                        OnAwake();
                    }
                }
                break;
        }
    }

    private void OnMovePlayed() {
        _turnCounter++;
        SpreadVirus();
    }

    private void SpreadVirus() {
        if (_canSpreadVirus) {
            var neighbours = LevelManager.Instance.GetAllNeighbouringBoovs(_levelObject);
            neighbours.RemoveAll(b => !b.IsStable || b.GetComponent<Infected>() != null || b is UnfoompableBoov);
            for (int i = 0; i < GiveVirusToXSurroundingBoov && neighbours.Count > 0; ++i) {
                int index = UnityEngine.Random.Range(0, neighbours.Count);
                var boov = neighbours[index];
                var infected = boov.CachedGameObject.AddComponent<Infected>();
                // New infections spread onward by InfectedWillGiveVirusToXSurroundingBoov, not by
                // this source's own count.
                infected.GiveVirusToXSurroundingBoov = InfectedWillGiveVirusToXSurroundingBoov;
                neighbours.RemoveAt(index);
                // The flag clears only once a boov is actually infected. With no eligible
                // neighbour, the source tries again on each later move.
                _canSpreadVirus = false;
            } 
        }
    }
}
