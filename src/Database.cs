/*
 * Keeps one data page per field, makes the most recently awakened Database reachable through the
 * static Instance, and on Awake passes each page by reference to InitPage so that method can
 * replace the field itself. ResetToDefaultData swaps a page that has IsDirty set for a new one: a
 * copy of its OriginalPage, or a blank ScriptableObject when there is none.
 */
using UnityEngine;

public partial class Database : MonoBehaviour
{
    private static Database sInstance;

    public ConfigurationData ConfigurationData;
    public PurchasablesData PurchasablesData;
    public WheelOfSmekData WheelOfSmekData;
    public EmbeddedMessagesData EmbeddedMessagesData;
    public MysteryBoxData MysteryBoxData;
    public RewardablesData RewardablesData;
    public VideoAdData VideoAdData;
    public AdData AdData;
    public MiniMapActivationData MiniMapData;
    public SpecialOffersData SpecialOffersData;
    public TipsData TipsData;
    public ABTestingData ABTestingData;

    /// <summary>
    /// Null until some Database has run Awake.
    /// </summary>
    public static Database Instance { get { return sInstance; } }

    private void Awake()
    {
        sInstance = this;

        InitPage(ref ConfigurationData);
        InitPage(ref PurchasablesData);
        InitPage(ref WheelOfSmekData);
        InitPage(ref EmbeddedMessagesData);
        InitPage(ref MysteryBoxData);
        InitPage(ref RewardablesData);
        InitPage(ref VideoAdData);
        InitPage(ref AdData);
        InitPage(ref MiniMapData);
        InitPage(ref SpecialOffersData);
        InitPage(ref TipsData);
        InitPage(ref ABTestingData);
    }

    public void ResetToDefaultData<T>(ref T page) where T : DataPage
    {
        // A page without IsDirty set is left as it is, reference included.
        if (page.IsDirty)
        {
            // Read before Destroy, so the source is still known after the old page is gone.
            var clone = page.OriginalPage;

            Object.Destroy(page);

            if (clone == null)
            {
                page = ScriptableObject.CreateInstance<T>();
            }
            else
            {
                page = Object.Instantiate(clone) as T;
                // The copy points back at the same source, so a later reset can copy from it
                // again.
                page.OriginalPage = clone;
            }
        }
    }
}
