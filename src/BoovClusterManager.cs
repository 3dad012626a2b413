/*
 * Tracks groups of Boov objects in a lazily created singleton. Callers register groups with
 * AddClusterToList, RemoveBoovInList strips a Boov from every group holding it, and Update drops
 * emptied groups. When a group empties, its paired index, unless -1, decrements the level's
 * other-object count, and once no groups remain the manager destroys its GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoovClusterManager : MonoBehaviour {
    private List<List<Boov>> _clusters = new List<List<Boov>>();
    /// <summary>
    /// Parallel to _clusters: entry i holds cluster i's other-object index or -1, so both lists
    /// must change together.
    /// </summary>
    private List<int> _indexesInOtherObjectList = new List<int>();

    private static BoovClusterManager _instance = null;
    public static BoovClusterManager Instance {
        get {
            if (_instance == null) {
                GameObject managerObject = new GameObject(typeof(BoovClusterManager).ToString());

                _instance = managerObject.AddComponent<BoovClusterManager>();
            }
            return _instance;
        }
    }

    void Update() {       
        for (int i = 0; i < _clusters.Count; ++i) {
            if (_clusters[i].Count == 0) {
                _clusters.RemoveAt(i);
                if (_indexesInOtherObjectList[i] != -1) {
                    LevelManager.Instance.DecrementOtherObjectsCountAtIndex(_indexesInOtherObjectList[i]);
                }
                _indexesInOtherObjectList.RemoveAt(i);
                // Steps back so the element shifted into slot i is not skipped.
                --i;
            }
        }
        if (_clusters.Count == 0) {
            // A later Instance access creates a fresh manager.
            GameObject.Destroy(gameObject);
        }
    }

    public void RemoveBoovInList(Boov boov, bool infected = false) {
        // Remove it in all list if in several (in case of Shuffle)
        for (int i = 0; i < _clusters.Count; ++i) {
            for (int j = 0; j < _clusters[i].Count; ++j) {
                if (_clusters[i][j] == boov) {
                    _clusters[i].RemoveAt(j);
                    --j;
                    // Each removal counts as one match unless the Boov was infected.
                    if (!infected) {
                        LevelManager.Instance.RegisterObstacleMatch("BoovCluster");
                    }
                }
            }
        }
    }
    
    public void AddClusterToList(List<Boov> clusterInListFormat, int indexInOtherObjectList = -1) {
        _clusters.Add(clusterInListFormat);
        _indexesInOtherObjectList.Add(indexInOtherObjectList);
    }

    public int GetClustersCount() {
        return _clusters.Count;
    }

    public void ResetClustersCount() {
        _clusters.Clear();
        _indexesInOtherObjectList.Clear();
    }

    public static bool VerifyInstance() {
        return _instance != null;
    }
}
