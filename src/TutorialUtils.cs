/*
 * Static helpers for tutorial drag-to-match selection: membership and neighbour-color checks used
 * while building a chain, reset of a discarded chain, and lookup of the power a chain's length
 * earns.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialUtils
{
    public static void ClearSelectedObjects(ref List<Boov> selectedObjs, ref Boov latestSelected)
    {
        // Unhighlights and resets every selected boov, empties the list and nulls the caller's
        // latest-selection reference.
        for (int i = 0; i < selectedObjs.Count; i++)
        {
            ClearHighlightAndPowerTile(selectedObjs[i]);
        }
        selectedObjs.Clear();
        latestSelected = null;
    }

    private static void ClearHighlightAndPowerTile(Boov boov)
    {
        boov.SetHighlight(false);
        boov.ResetColor();
        boov.NextPower = Boov.Powers.None;
        boov.TempItem = Boov.Items.None;
    }

    public static bool IsNew(Boov obj, List<Boov> selectedObjs)
    {
        // Reference comparison, linear in chain length.
        for (int i = 0; i < selectedObjs.Count; i++)
        {
            if (selectedObjs[i] == obj)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first selected boov that neighbours boov and whose color boov matches, or null,
    /// including for an empty list.
    /// </summary>
    public static Boov GetNeighbourMatchingColor(Boov boov, List<Boov> selectedObjs)
    {
        if (selectedObjs.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < selectedObjs.Count; i++)
        {
            if (LevelManager.Instance.IsNeighbour(selectedObjs[i], boov) && boov.MatchesColor(selectedObjs[i].Color))
            {
                return selectedObjs[i];
            }
        }
        return null;
    }

    public static Boov.Powers GetSelectionPower(List<Boov> selectedObjs)
    {
        // The override list takes priority; the first entry whose BoovCount equals the chain
        // length exactly wins, e.g. a count of 4 matches only an entry for 4, and no match gives
        // None.
        List<LevelManager.PowerInMatch> powersInMatch = LevelManager.Instance.PowersInMatchOverride != null ? LevelManager.Instance.PowersInMatchOverride : LevelManager.Instance.PowersInMatch;

        for (int i=0; i<powersInMatch.Count; i++)
        {
            if (selectedObjs.Count == powersInMatch[i].BoovCount)
            {
                return powersInMatch[i].Power;
            }
        }
        return Boov.Powers.None;
    }
}
