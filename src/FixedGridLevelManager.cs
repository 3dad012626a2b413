/*
 * Tracks boovs laid out in six fixed columns spaced one boov diameter apart, starting at x -465.
 * Spawning asks FixedBoovXPosition for a column, which picks the emptiest one and reserves a slot
 * in _boovCountPerColumn. AddBoovToGrid then records the boov in that column's GridColumn, and
 * RemoveBoov undoes both. The lazily created singleton builds its GridColumns on first access, and
 * Reset rebuilds them, so counts and columns are cleared together.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FixedGridLevelManager : MonoBehaviour {

    private const int kNumberOfColumns = 6;
    private const int kMaxBoovsPerColumn = 10;
    private const int kStartingBoovXpos = -465;
    public const int kStartingBoovYpos = -205;
    public const int kBoovDiameter = 98;
    public const float kMovingFactor = 800f;

    /// <summary>
    /// Reserved count per column, index-aligned with _columns. It gains one entry per column as
    /// columns are first used, so it can hold fewer than six entries.
    /// </summary>
    private List<int> _boovCountPerColumn = new List<int>();
    private List<GridColumn> _columns = new List<GridColumn>();

    private static FixedGridLevelManager _sInstance;

    /// <summary>
    /// FillColumns reads _sInstance, so the instance must be assigned before it runs.
    /// </summary>
    public static FixedGridLevelManager Instance {
        get {
            if( _sInstance == null ) {
                GameObject go = new GameObject(typeof(FixedGridLevelManager).ToString());
                _sInstance = go.AddComponent<FixedGridLevelManager>();

                FillColumns();
            }
            return _sInstance;
        }
    }

    /// <summary>
    /// Fills columns left to right until all six have an entry, then returns the column with the
    /// lowest count under ten, earliest on ties. For example, counts 3,2,2,4,5,6 give column 1. If
    /// every column holds ten, no count is below minVal and column 0 is returned.
    /// </summary>
    private int getNextColumnToSpawnBoov() {
        int column = 0;
        int minVal = kMaxBoovsPerColumn;
        if(_boovCountPerColumn.Count < kNumberOfColumns) {
            column = _boovCountPerColumn.Count;
        } else {
            for(int i=0; i<_boovCountPerColumn.Count; i++) {
                if(_boovCountPerColumn[i] < minVal) {
                    column = i;
                    minVal = _boovCountPerColumn[i];
                }
            }
        }
        return column;
    }

    private static void FillColumns() {
        for(int i = 0; i < kNumberOfColumns; i++) {
            GameObject go = new GameObject(typeof(GridColumn).ToString());
            _sInstance._columns.Add(go.AddComponent<GridColumn>());
        }
    }

    public static bool VerifyInstance() {
        return _sInstance != null;
    }

    public void Reset() {
        _boovCountPerColumn.Clear();
        _columns.Clear();
        FillColumns();
    }

    public int FixedBoovXPosition() {
        int col = getNextColumnToSpawnBoov();
        if(col < kMaxBoovsPerColumn) {
            // A column without an entry is always the next index, so Add appends it in order.
            if(col < _boovCountPerColumn.Count) {
                _boovCountPerColumn[col]++;
            } else {
                _boovCountPerColumn.Add(1);
            }
        }

        // Column 2 gives -465 + 98 * 2 = -269.
        return kStartingBoovXpos + kBoovDiameter * col;
    }

    public void RemoveBoov(Boov boov, float xpos) {
        // Inverts the spawn x formula with integer division: x -269 gives (-269 + 465) / 98 = 196
        // / 98 = 2.
        int boovCol = ((int)xpos - kStartingBoovXpos) / kBoovDiameter;
        // Ignores positions outside tracked columns and columns already empty, so counts never go
        // negative, and a piece that is not in the column: one outside the grid (a spawner's keeps
        // FixedXPos 0, column 4) lowers no column's count.
        if(boovCol < _boovCountPerColumn.Count && _boovCountPerColumn[boovCol] > 0 && _columns[boovCol].GetBoovIndex(boov) >= 0) {
            _boovCountPerColumn[boovCol]--;
            _columns[boovCol].RemoveBoov(boov);
        }
    }

    public int AddBoovToGrid(Boov boov, float xpos) {
        // xpos must come from FixedBoovXPosition so the derived index names one of the six built
        // columns.
        int boovCol = ((int)xpos - kStartingBoovXpos) / kBoovDiameter;

        _columns[boovCol].AddBoov(boov);
        // The new boov's index in its column, read as the last entry after AddBoov.
        return _columns[boovCol].GetCount() - 1;
    }

    public int GetColumnIndexFromXPosition(float xPos) {
        return ((int)xPos - kStartingBoovXpos) / kBoovDiameter;
    }

    public Boov GetBoovInGrid(int columnIndex, int indexInColumn) {
        // Column indexes at or past the number of built columns give null.
        if(_columns.Count > columnIndex) {
            return _columns[columnIndex].GetBoovAtIndex(indexInColumn);
        }
        return null;
    }
    public int GetBoovIndex(int columnIndex, Boov boov) {
        return _columns[columnIndex].GetBoovIndex(boov);
    }

    public bool ColumnHadChanged(int columnIndex) {
        return _columns[columnIndex].ChangeHappenedInColumn;
    }

    public bool HasReachedMaxBoovCount {
        get {
            int counter = 0;
            for(int i=0; i<_boovCountPerColumn.Count; i++) {
                counter += _boovCountPerColumn[i];
            }

            // True once reserved counts sum to 60, six columns times ten.
            return counter >= kNumberOfColumns * kMaxBoovsPerColumn;
        }
    }
}
