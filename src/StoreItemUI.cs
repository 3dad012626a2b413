/*
 * Binds one coin store entry to its tk2d sprites and texts, switching between a normal and a
 * discounted look. Setters write text only when it changes, PercentOff drives the discount UI and
 * its localized label, and Buy reports the item's Id through OnBuy. IsValid is read by the coin
 * store layouts to decide which entries are shown.
 */
using System;
using UnityEngine;

public class StoreItemUI : MonoBehaviour
{
    public tk2dSprite Icon;
    public GameObject TopSellerIcon;
    public tk2dTextMesh QuantityText;
    public tk2dTextMesh PriceText;
    public tk2dTextMesh RegularPriceText;
    public tk2dTextMesh DiscountedPriceText;
    public tk2dTextMesh PercentOffText;
    public tk2dTextMesh OffText;
    public GameObject NormalItemUI;
    public GameObject DiscountedItemUI;
    public GameObject DiscountedItemFullTextGo;
    public tk2dBaseSprite BackgroundFill;
    public tk2dBaseSprite BackgroundStroke;
    public tk2dBaseSprite ButtonFill;
    public tk2dBaseSprite ButtonStroke;
    public tk2dBaseSprite IconBackground;
    public ColorStyle[] ColorStyles;

    /// <summary>
    /// This defaults to a no-op, so Buy works before a handler is assigned.
    /// </summary>
    public Action<string> OnBuy = _ => { };

    private int _percentOff;

    public string Id { get; set; }

    public string FormattedPrice
    {
        set
        {
            if (PriceText.text != value)
            {
                PriceText.text = value;
                if (DiscountedPriceText != null)
                {
                    // The discounted layout shows the same price, so both texts are kept in step
                    // when it exists.
                    DiscountedPriceText.text = value;
                }
            }
        }
    }

    public string FormattedRegularPrice
    {
        set
        {
            if (RegularPriceText != null && RegularPriceText.text != value)
            {
                RegularPriceText.text = value;
            }
        }
    }

    public int PercentOff
    {
        get { return _percentOff; }
        set
        {
            if (_percentOff != value)
            {
                _percentOff = value;
                if (PercentOffText != null)
                {
                    // Replaces the whole text, so the "-" prefix is added again.
                    PercentOffText.text = value.ToString() + "%";
                    // This is reapplied after each text change because the minus prefix for
                    // languages without an off word lives in the text itself.
                    UpdateDiscountOffLocalization();
                }
                ActivateDeactivateDiscountUI(value > 0);
            }
        }
    }

    public string FormattedQuantity
    {
        set
        {
            if (QuantityText.text != value)
            {
                QuantityText.text = value;
            }
        }
    }

    public bool IsValid { get; set; }

    public bool IsTopSeller
    {
        set
        {
            if (TopSellerIcon != null)
            {
                TopSellerIcon.SetActive(value);
            }
        }
    }

    public void Buy()
    {
        if (OnBuy != null)
        {
            OnBuy(Id);
        }
    }

    private void Awake()
    {
        // This applies the starting discount state, since the PercentOff setter runs only when the
        // value changes.
        ActivateDeactivateDiscountUI(_percentOff > 0);
        UpdateDiscountOffLocalization();
    }

    public void ActivateDeactivateDiscountUI(bool activate)
    {
        if (DiscountedItemUI == null)
        {
            return;
        }

        NormalItemUI.SetActive(!activate);
        DiscountedItemUI.SetActive(activate);
        // Recoloring happens only on activation and only when a sale style name is configured.
        // Deactivating leaves the last colors in place.
        if (activate && ColorStyles != null && ColorStyles.Length > 0 && Database.Instance != null && Database.Instance.PurchasablesData.CoinStoreOverride != null && !string.IsNullOrEmpty(Database.Instance.PurchasablesData.CoinStoreOverride.SaleItemColorStyle))
        {
            var styleName = Database.Instance.PurchasablesData.CoinStoreOverride.SaleItemColorStyle;
            for (var i = 0; i < ColorStyles.Length; i++)
            {
                var style = ColorStyles[i];
                // With no matching style nothing is recolored, and if several styles share the
                // name, the last one wins.
                if (style.Name == styleName)
                {
                    BackgroundFill.color = style.BackgroundFillColor;
                    BackgroundStroke.color = style.BackgroundStrokeColor;
                    ButtonFill.color = style.ButtonFillColor;
                    ButtonStroke.color = style.ButtonStrokeColor;
                    IconBackground.color = MakeDarkerColor(style.BackgroundFillColor);
                }
            }
        }
    }

    public void UpdateDiscountOffLocalization()
    {
        if (DiscountedItemUI == null)
        {
            return;
        }
        // If "off" translation doesn't exist (some languages don't have it), put minus prefix to the percentage text and recenter it
        if (OffText.text == "n/a")
        {
            PercentOffText.text = "-" + PercentOffText.text;
            // Moving the group to local y 0 recenters the percentage once the off label is hidden.
            DiscountedItemFullTextGo.transform.localPosition = new Vector3(DiscountedItemFullTextGo.transform.localPosition.x,
                0,
                DiscountedItemFullTextGo.transform.localPosition.z);
            OffText.gameObject.SetActive(false);
        }
    }

    private Color MakeDarkerColor(Color color)
    {
        float amount = 0.8f;
        // This scales each channel to 80 percent, so (1, 0.5, 0) becomes (0.8, 0.4, 0). The
        // three-argument constructor sets alpha to 1.
        return new Color(color.r * amount, color.g * amount, color.b * amount);
    }

    [Serializable]
    public struct ColorStyle
    {
        /// <summary>
        /// This is matched against the configured sale style name.
        /// </summary>
        public string Name;
        public Color BackgroundFillColor;
        public Color BackgroundStrokeColor;
        public Color ButtonFillColor;
        public Color ButtonStrokeColor;
    }
}
