/*
 * Marks a boov as infected. On creation it strips the boov's powers and attaches a virus effect.
 * On the next played move it infects up to a set number of random eligible neighbours, spawns a
 * bubble at its spot and recycles its own boov. Remove instead cures it by returning the effect
 * and destroying only this component.
 */
using UnityEngine;

public class Infected : MonoBehaviour {

    private GameObject _cachedGameObject;
    public int GiveVirusToXSurroundingBoov { get; set; }
    private FXHelper.Effect _vfx;

    void Awake() {
        LevelManager.Instance.OnMovePlayed += SpreadVirus;
        _cachedGameObject = gameObject;
        _vfx = FXHelper.Instance.GetOrCreateEffect("FX_VirusOnBoov");
        var boov = _cachedGameObject.GetComponent<Boov>();
        if (boov != null) {
            boov.NextPower = Boov.Powers.None;
            boov.Power = Boov.Powers.None;
            boov.UpdatePowerVisual();
            _vfx.CachedTransform.parent = boov.Sprite.transform;
        } else {
            _vfx.CachedTransform.parent = _cachedGameObject.transform;
        }
        _vfx.CachedTransform.localPosition = new Vector3(0f, 0f, -200f);
    }

    void OnDisable() {
        if (LevelManager.Instance != null) LevelManager.Instance.OnMovePlayed -= SpreadVirus;
    }

    void OnDestroy() {
        if (LevelManager.Instance != null) LevelManager.Instance.OnMovePlayed -= SpreadVirus;
    }

    public void Remove() {
        if (_vfx != null) {
            FXHelper.Instance.RecycleEffect(_vfx);
            _vfx = null;
        }
        if (LevelManager.Instance != null) LevelManager.Instance.OnMovePlayed -= SpreadVirus;
        Destroy(this);
    }

    private void SpreadVirus() {
        // Unsubscribing first means each infection spreads once. C# delegates are immutable, so
        // handlers added by neighbours infected below first run on the following move.
        LevelManager.Instance.OnMovePlayed -= SpreadVirus;
        var neighbours = LevelManager.Instance.GetAllNeighbouringBoovs(_cachedGameObject.GetComponent<LevelObject>());
        // Only stable, uninfected boovs that are not UnfoompableBoov can catch the virus.
        neighbours.RemoveAll(b => !b.IsStable || b.GetComponent<Infected>() != null || b is UnfoompableBoov);

        // Picks distinct neighbours at random. With a count of 2 and five candidates, two are
        // infected; with a single candidate, the loop stops after it. Each new infection passes on
        // the same count.
        for (int i=0; i<GiveVirusToXSurroundingBoov && neighbours.Count > 0; ++i) {
            var r = UnityEngine.Random.Range(0, neighbours.Count);
            var boov = neighbours[r];
            var infected = boov.CachedGameObject.AddComponent<Infected>();
            infected.GiveVirusToXSurroundingBoov = GiveVirusToXSurroundingBoov;
            neighbours.RemoveAt(r);
        }

        var pop = LevelManager.Instance.GetOrCreateLevelObject("Bubble") as Bubble;
        pop.CachedTransform.position = _cachedGameObject.transform.position;


        var boovMonobehavior = _cachedGameObject.GetComponent<Boov>();
        if (boovMonobehavior.IsInCluster) {
            BoovClusterManager.Instance.RemoveBoovInList(boovMonobehavior, true);
        }
        if (boovMonobehavior.IsBomb()) {
            LevelManager.Instance.RemoveBombFromList(boovMonobehavior as Bomb);
        }
        if (boovMonobehavior != null) LevelManager.Instance.RecycleObject(boovMonobehavior);
    }
}
