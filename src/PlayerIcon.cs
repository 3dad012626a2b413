/*
 * Player avatar badge that shows the active player's downloaded picture from a shared atlas, or a
 * character sprite when no picture is available. It redraws when enabled and on every
 * picture-download event while enabled. Awake keeps the picture mesh's original UVs so each redraw
 * maps from them and not from an earlier remap.
 */
using UnityEngine;

public class PlayerIcon : MonoBehaviour {

    public GameObject Picture;
    public tk2dBaseSprite Sprite;
    
    private MapParallax _cachedMapParallax;
    private Transform _cachedTransform;
    private Mesh _profilePictureMesh;
    private Vector2[] _originUV;

    public Transform CachedTransform {
        get {
            if (_cachedTransform == null) {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }

    public MapParallax CachedMapParallax {
        get {
            if (_cachedMapParallax == null) {
                _cachedMapParallax = GetComponent<MapParallax>();
            }
            return _cachedMapParallax;
        }
    }

    private void Awake() {
        // MeshFilter.mesh gives this renderer its own mesh instance, so changing its UVs does not
        // affect other users of the shared mesh.
        _profilePictureMesh = Picture.GetComponent<MeshFilter>().mesh;
        _originUV = _profilePictureMesh.uv;
    }

    private void OnEnable() {
        UpdatePicture(false);
        ServerCommandManager.Instance.OnPictureDownloaded += UpdatePicture;
    }

    private void OnDisable() {
        ServerCommandManager.Instance.OnPictureDownloaded -= UpdatePicture;
    }

    /// <summary>
    /// The bool argument is unused; it matches the OnPictureDownloaded event signature.
    /// </summary>
    public void UpdatePicture(bool dummy) {
        AvatarImageManager.PlayerEntry playerEntry = null;
        // An atlas entry is looked up only when the active player has a non-empty avatar URL;
        // otherwise the sprite fallback is used.
        if (MirrorsCache.Instance.ActivePlayer != null && !string.IsNullOrEmpty(MirrorsCache.Instance.ActivePlayer.AvatarImageUrl)) {
            playerEntry = AvatarImageManager.Instance.GetPlayerEntry(MirrorsCache.Instance.ActivePlayer.Id);
        }
        if (playerEntry != null) {
            Picture.SetActive(true);
            Sprite.gameObject.SetActive(false);
            if (playerEntry != null) {
                Picture.GetComponent<Renderer>().material.mainTexture = AvatarImageManager.Instance.Atlas;
                Vector2[] atlasUVs = new Vector2[_originUV.Length];
                for (int i = 0; i < _originUV.Length; ++i) {
                    // Maps each original UV into the entry's atlas rectangle: u' = u * width + x,
                    // v' = v * height + y. Example: UV (1, 1) with rect x 0.5, y 0.25, width 0.25,
                    // height 0.25 gives (0.75, 0.5).
                    atlasUVs[i] = new Vector2( _originUV[i].x * playerEntry.AltasUVs.width + playerEntry.AltasUVs.x,
                    _originUV[i].y * playerEntry.AltasUVs.height + playerEntry.AltasUVs.y);
                }
                _profilePictureMesh.uv = atlasUVs;
            }   
        }
        else {
            Picture.SetActive(false);
            Sprite.gameObject.SetActive(true);
            Sprite.SetSprite(GetSpriteName());
        }
    }

    private string GetSpriteName() {
        // Falls back to "Oh" when no character is selected, giving "ProgressionPhoto_Oh".
        string characterName = string.IsNullOrEmpty(GameFlowManager.Instance.SelectedCharacter) ? "Oh" : GameFlowManager.Instance.SelectedCharacter;
        return "ProgressionPhoto_" + characterName;
    }
}
