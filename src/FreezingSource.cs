/*
 * Spreads ice after each played move. Every FreezingSource joins a static list, and only the
 * master has SpreadFreeze subscribed to LevelManager.OnMovePlayed. A spread picks a random normal,
 * non-obstacle Boov next to any source or one of its Frozen children. It replaces that Boov with a
 * new Frozen whose HP is the chosen source's FreezingLevel and adds it to that source's children.
 * A damaged Frozen sets a shared flag that cancels the next spread, and a destroyed one is dropped
 * from its source's list.
 */
using System.Collections.Generic;

public class FreezingSource : LevelObject
{
    private struct FreezeCandidate
    {
        public Boov Candidate;
        public List<FreezingSource> Sources;

        public FreezeCandidate(Boov candidate)
        {
            Candidate = candidate;
            Sources = new List<FreezingSource>();
        }
    }

    /// <summary>
    /// Shared by every source in the scene; its first entry takes over as master when the current
    /// master is destroyed.
    /// </summary>
    private static List<FreezingSource> _sources = new List<FreezingSource>();
    /// <summary>
    /// Static, so a hit on any source's Frozen child skips the single next spread for the whole
    /// board.
    /// </summary>
    private static bool _skipNextSpread = false;
    private bool _isMaster;

    [UnityEngine.Range(1, 5)]
    public int FreezingLevel = 1;

    public List<Frozen> FrozenChilds = new List<Frozen>();

    protected override void Awake()
    {
        base.Awake();
        IsRecyclable = false;

        if (_sources.Count == 0)
        {
            RegisterAsMaster();
        }

        _sources.Add(this);

        for (int i = 0; i < FrozenChilds.Count; ++i)
        {
            FrozenChilds[i].OnBreak += OnFrozenChildBreak;
            FrozenChilds[i].OnBroken += OnFrozenChildBroken;
        }
    }

    protected void RegisterAsMaster()
    {
        _isMaster = true;
        _skipNextSpread = false;

        if (LevelManager.Instance != null)
        {
            // Removing before adding keeps this handler subscribed at most once if the instance
            // registers again.
            LevelManager.Instance.OnMovePlayed -= SpreadFreeze;
            LevelManager.Instance.OnMovePlayed += SpreadFreeze;
        }
    }

    protected void SpreadFreeze()
    {
        if (_skipNextSpread)
        {
            _skipNextSpread = false;
            return;
        }

        LevelObject levelObject = null;
        List<FreezeCandidate> freezeCandidates = new List<FreezeCandidate>();

        for (int i = 0; i < LevelManager.Instance.Objects.Count; ++i)
        {
            levelObject = LevelManager.Instance.Objects[i];
            if (levelObject is Boov && (levelObject as Boov).State == Boov.StateNormal && !(levelObject as Boov).IsObstacle())
            {
                FreezeCandidate freezeCandidate = new FreezeCandidate(levelObject as Boov);
                FreezingSource source = null;
                for (int j = 0; j < _sources.Count; ++j)
                {
                    bool isFine = false;
                    source = _sources[j];
                    for (int k = 0; k < source.FrozenChilds.Count; ++k)
                    {
                        if (CanFreezeSpread(source.FrozenChilds[k], levelObject))
                        {
                            isFine = true;
                            // The break counts a source once, even when the Boov touches several
                            // of its children, and the check against the source itself is then
                            // skipped.
                            freezeCandidate.Sources.Add(source);
                            break;
                        }
                    }

                    if (!isFine && CanFreezeSpread(source, levelObject))
                    {
                        freezeCandidate.Sources.Add(source);
                    }
                }

                if (freezeCandidate.Sources.Count > 0)
                {
                    freezeCandidates.Add(freezeCandidate);
                }
            }
        }

        if (freezeCandidates.Count > 0)
        {
            Frozen frozenChild = LevelManager.Instance.GetOrCreateLevelObject("Frozen", false) as Frozen;
            Damageable frozenChildDamageable = frozenChild.GetComponent<Damageable>();
            // A Boov next to two sources is one candidate listing both, so every eligible Boov has
            // equal odds, and the source is then drawn from its neighbours.
            FreezeCandidate candidate = freezeCandidates[UnityEngine.Random.Range(0, freezeCandidates.Count)];
            FreezingSource masterSource = candidate.Sources[UnityEngine.Random.Range(0, candidate.Sources.Count)];

            // The new ice's hit points follow the chosen source's FreezingLevel, from 1 to 5.
            frozenChildDamageable.TotalHP = masterSource.FreezingLevel;
            frozenChildDamageable.Reset();

            frozenChild.CachedTransform.localPosition = candidate.Candidate.CachedTransform.localPosition;

            frozenChild.OnBreak += masterSource.OnFrozenChildBreak;
            frozenChild.OnBroken += masterSource.OnFrozenChildBroken;
            masterSource.FrozenChilds.Add(frozenChild);

            AudioController.Play("sfx_ice_break");
            LevelManager.Instance.RecycleObject(candidate.Candidate);
        }
    }

    protected bool CanFreezeSpread(LevelObject fromObject, LevelObject toObject)
    {
        return LevelManager.Instance.IsNeighbour(fromObject, toObject);
    }

    protected void OnFrozenChildBreak(Frozen frozenChild)
    {
        // Any damage to a child, even a hit it survives, cancels the next spread.
        _skipNextSpread = true;
    }

    protected void OnFrozenChildBroken(Frozen frozenChild)
    {
        frozenChild.OnBreak -= OnFrozenChildBreak;
        frozenChild.OnBroken -= OnFrozenChildBroken;
        FrozenChilds.Remove(frozenChild);
    }

    public override void OnDestroy()
    {
        for (int i = 0; i < FrozenChilds.Count; ++i)
        {
            FrozenChilds[i].OnBreak -= OnFrozenChildBreak;
            FrozenChilds[i].OnBroken -= OnFrozenChildBroken;
        }

        FrozenChilds = null;

        _sources.Remove(this);
        // Hands the subscription to the first remaining source so spreading goes on after the
        // master is gone.
        if (_isMaster && _sources.Count > 0)
        {
            _isMaster = false;
            LevelManager.Instance.OnMovePlayed -= SpreadFreeze;
            _sources[0].RegisterAsMaster();
        }

        base.OnDestroy();
    }
}
