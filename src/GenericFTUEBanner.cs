/*
 * Presents a banner's title and description; setting the description rebuilds the text mesh and
 * resizes the description background to fit. Awake records the local position, which OnEnable
 * restores each time, and hides the full-screen background.
 */
using UnityEngine;

public class GenericFTUEBanner : MonoBehaviour
{
    private Vector3 _originalLocalPosition;

    public tk2dTextMesh TitleTextMesh;
    public tk2dTextMesh DescriptionTextMesh;
    public tk2dBaseSprite FullScreenBackground;
    public tk2dSlicedSprite DescriptionBackgroundSprite;
    public float Padding = 20.0f;

    public string Title
    {
        get { return TitleTextMesh.text; }
        set { TitleTextMesh.text = value; }
    }

    public string Description
    {
        get { return DescriptionTextMesh.text; }
        set
        {
            // Raising maxChars to the text length keeps long descriptions from being cut off;
            // Commit builds the mesh now so its bounds are current.
            DescriptionTextMesh.maxChars = value.Length;
            DescriptionTextMesh.text = value;
            DescriptionTextMesh.Commit();

            ResizeBackgroundToMatchText();
        }
    }

    protected virtual void Awake()
    {
        _originalLocalPosition = transform.localPosition;

        HideFullScreenBackground();
    }

    public void ShowFullScreenBackground()
    {
        FullScreenBackground.gameObject.SetActive(true);
    }

    public void HideFullScreenBackground()
    {
        FullScreenBackground.gameObject.SetActive(false);
    }

    protected virtual void OnEnable()
    {
        transform.localPosition = _originalLocalPosition;
    }

    private void ResizeBackgroundToMatchText()
    {
        MeshFilter meshFilter = DescriptionTextMesh.GetComponent<MeshFilter>();
        if (meshFilter != null && meshFilter.sharedMesh != null)
        {
            Bounds meshBounds = meshFilter.sharedMesh.bounds;

            Vector2 dimensions = DescriptionBackgroundSprite.dimensions;
            // Only the height changes: text height plus Padding, so extents.y 40 gives 100 with
            // the default 20.
            dimensions.y = meshBounds.extents.y * 2 + Padding;
            DescriptionBackgroundSprite.dimensions = dimensions;
        }
    }
}
