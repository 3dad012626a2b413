/*
 * Marks which Boov pieces should show the candidate-rotating effect, meaning those that could
 * extend the current selection. The level's objects are split into a work list and a candidate
 * list. The candidate set then grows outward from the selected pieces through matching neighbours,
 * and each piece pulled in is marked. Both lists are reused across calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoovCandidateFinder 
{
    private float _timeSinceUpdateRotatingCandidates = 0;
    private bool _lastMustRotateCandidates = false;
    private List<Boov> _tempWorkList = new List<Boov>();
    private List<Boov> _tempCandidateList = new List<Boov>();

    /// <summary>
    /// Meant to be called every frame; it recomputes only after one second of accumulated
    /// deltaTime, when forceRefresh is set, or when the selection switches between empty and
    /// non-empty.
    /// </summary>
    public void UpdateRotatingCandidates<T>( List<T> objects, List<Boov> selectedBoovs, bool forceRefresh = false ) where T : LevelObject
    {
        _timeSinceUpdateRotatingCandidates += Time.deltaTime;
        bool mustRotateCandidates = selectedBoovs.Count > 0;

        if (!forceRefresh && _timeSinceUpdateRotatingCandidates < 1f && mustRotateCandidates == _lastMustRotateCandidates)
        {
            return;
        }

        _tempWorkList.Clear();
        _tempCandidateList.Clear();


        _timeSinceUpdateRotatingCandidates = 0f;
        _lastMustRotateCandidates = mustRotateCandidates;

        for (int i = 0; i < objects.Count; ++i)
        {
            Boov boov = objects[i] as Boov;
            if (boov != null)
            {
                // Every Boov's flag is cleared first, so with an empty selection the method
                // returns with all flags off.
                boov.IsCandidateRotating = false;
                // Unselected, fully opaque pieces become work items; selected pieces and any piece
                // with alpha below 1 seed the candidate list.
                if (selectedBoovs.Contains(boov) == false && boov.GetAlpha() == 1f)
                {
                    _tempWorkList.Add(boov);
                }
                else
                {
                    _tempCandidateList.Add(boov);
                }
            }
        }

        if (!mustRotateCandidates)
        {
            return;
        }

        int lastWorkListCount = -1;

        // Repeats passes until one moves nothing: a red piece touching a selected red piece joins
        // in the first pass, and a red piece touching only that one joins then or in the next
        // pass.
        while (lastWorkListCount != _tempWorkList.Count)
        {
            lastWorkListCount = _tempWorkList.Count;
            // Walking backwards keeps RemoveAt from skipping items, and the break leaves the inner
            // loop as soon as the candidate list grows.
            for (int i = _tempWorkList.Count - 1; i >= 0; --i)
            {
                Boov boov = _tempWorkList[i];
                for (int j = _tempCandidateList.Count - 1; j >= 0; --j)
                {
                    Boov candidate = _tempCandidateList[j];
                    // Rainbow pieces match any candidate colour, and Bombs qualify even when
                    // counted as obstacles.
                    bool isNeighbour = boov.IsSelectable &&
                                       (boov.IsObstacle() == false || boov is Bomb) &&
                                       (boov.Color == candidate.Color || boov.Color == Boov.Colors.Rainbow) &&
                                       LevelManager.Instance.IsNeighbour(boov, candidate);
                    if (isNeighbour)
                    {
                        boov.IsCandidateRotating = true;
                        _tempCandidateList.Add(_tempWorkList[i]);
                        _tempWorkList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        // Selected Rainbow pieces also mark each adjacent non-obstacle piece still in the work
        // list, whatever its colour; these stay in the work list, so the marking spreads no
        // further.
        for (int i = 0; i < _tempCandidateList.Count; ++i)
        {
            Boov candidate = _tempCandidateList[i];
            if (candidate.Color == Boov.Colors.Rainbow && selectedBoovs.Contains(candidate))
            {
                for (int j = 0; j < _tempWorkList.Count; ++j)
                {
                    Boov boov = _tempWorkList[j];
                    bool isNeighbour = boov.IsObstacle() == false &&
                                        LevelManager.Instance.IsNeighbour(boov, candidate);
                    if (isNeighbour)
                    {
                        boov.IsCandidateRotating = true;
                    }
                }
            }
        }
    }
}
