/*
 * Displays a reward, either directly or wrapped in a gift box that opens on tap, on back, or on a
 * timer. SetContent must be called for each reward. It stores the texts, restores the gift scale
 * and position captured in Awake, and picks one of three layouts: gift or mystery box, video
 * reward, or plain item. For a gift, ScaleGift shrinks the box into place and opens it after two
 * more seconds. OnGiftClicked plays an opening effect, and 0.8 seconds later OnGiftOpened reveals
 * the icon, name, description and stamp. Update times from OnShow: it opens a gift after
 * DelayUntilAutoGiftOpen seconds, then clears the gift flag, and once the flag is clear it calls
 * OnNextClicked after DelayUntilAutoRewardNext seconds.
 */
using System.Collections;
using UnityEngine;

public class RewardItemPopup : View
{

    private Transform _giftCachedTransform;
    private FXHelper.Effect _giftOpeningEffect;

    public float DelayUntilAutoGiftOpen = 4.0f;
    public float DelayUntilAutoRewardNext = 7.0f;


    public tk2dTextMesh Title;
    public tk2dTextMesh ItemName;

    public tk2dSprite ItemIcon;

    public GameObject Icon;
    public GameObject Gift;
    public tk2dSprite GiftIcon;

    public GameObject NextButton;

    public GameObject NewStamp;
    public GameObject ItemNameGO;

    public Collider GiftOpenCollider;

    /// <summary>
    /// Guards gift opening, so tap, back, the ScaleGift coroutine and the Update timer start the
    /// opening effect only once per SetContent.
    /// </summary>
    private bool _alreadyClicked;

    private string _title;
    private string _name;
    private string _id;
    private string _description;
    private bool _isMysteryBox = false;
    private bool _isMysteryBoxCoin = false;
    private FXHelper.Effect _coinEffect;

    public tk2dTextMesh DescriptionTextMesh;
    public EaseInEaseOutAnimator DescriptionPoleAnimator;
    public EaseInEaseOutAnimator DescriptionTextAnimator;
    public tk2dTextMesh CoinPlusQuantity;

    private float _showTime;

    /// <summary>
    /// Update clears this after opening a gift, which switches Update to the auto-close timer;
    /// _isGiftcopy keeps the original value for OnNextClicked's mini-map check.
    /// </summary>
    private bool _isGift;
    private bool _isGiftcopy;


    /// <summary>
    /// Captured in Awake and restored in every SetContent, because ScaleGift and the coin layout
    /// change the gift's scale and position.
    /// </summary>
    private Vector3 _originalGiftSpriteScale;
    private Vector3 _originalGiftLocalPosition;

    public override void Init(ViewManager menuManager)
    {
        base.Init(menuManager);
        _giftCachedTransform = Gift.transform;
    }

    public void SetContent(string title, string icon, string name, string description, bool isGift, string UnlockId = null, bool isMysteryBox = false, bool isVideoReward = false)
    {
        _title = title;
        _name = name;
        _description = description;
        _isMysteryBox = isMysteryBox;
        _isMysteryBoxCoin = false;
        _alreadyClicked = false;
        _id = UnlockId;
        // A mystery box is always presented as a gift.
        _isGift = isGift || isMysteryBox;
        _isGiftcopy = _isGift;

        DescriptionPoleAnimator.gameObject.SetActive(false);
        DescriptionTextAnimator.gameObject.SetActive(false);
        ItemName.gameObject.SetActive(true);

 

        DescriptionPoleAnimator.gameObject.SetActive(false);
        DescriptionTextAnimator.gameObject.SetActive(false);
        ItemName.gameObject.SetActive(true);
        // Restores the gift before choosing a layout, since a previous coin reward may have shrunk
        // and moved it.
        GiftIcon.scale = _originalGiftSpriteScale;
        _giftCachedTransform.localPosition = _originalGiftLocalPosition;

        if (_isGift)
        {

            Icon.SetActive(false);
            NextButton.SetActive(false);
            GiftOpenCollider.enabled = true;
            Gift.SetActive(true);
            ItemIcon.SetSprite(icon);
            if (isMysteryBox)
            {
                GiftIcon.SetSprite(Database.Instance.MysteryBoxData.BoxSpriteName);
                Title.text = SellariaLocalization.Instance.GetValue("MysteryBox_Title");
                ItemName.gameObject.SetActive(false);
                // Marks a mystery box that holds coins, so OnGiftOpened shows the name as a "+"
                // quantity instead of the item name.
                _isMysteryBoxCoin = (icon == "SmekCoinBig");
            }
            else
            {
                Title.text = SellariaLocalization.Instance.GetValue("RewardItemPopup_GiftReceived");
                ItemName.gameObject.SetActive(false);
            }
            StartCoroutine(ScaleGift());
        }
        else if (isVideoReward)
        {
            GiftOpenCollider.enabled = false;
            Gift.SetActive(false);
            Icon.SetActive(true);
            ItemIcon.SetSprite(icon);
            NextButton.SetActive(true);
            ItemName.text = name;
            Title.text = title;
            Gift.GetComponent<UIAnimator>().enabled = false;
        }
        else
        {
            GiftOpenCollider.enabled = false;
            Gift.SetActive(true);
            // For a plain item, the Gift object's own sprite shows the icon while the Icon object
            // stays hidden.
            Gift.GetComponent<tk2dSprite>().SetSprite(icon);
            Icon.SetActive(false);
            NextButton.SetActive(true);
            ItemName.text = name;
            Title.text = title;
            Gift.GetComponent<UIAnimator>().enabled = false;
        }

        // For coin rewards, plays the coin effect offset by -10 on z from the Icon, shows the name
        // as a "+" amount, and shrinks the gift to 0.9 scale at y = -23.
        if (icon == "CoinsGift")
        {
            _coinEffect = FXHelper.Instance.GetOrCreateEffect("FX_CoinUI", false);
            FXHelper.Instance.PlayInstantEffect(_coinEffect, Icon.transform.position - new Vector3(0,0,10), _coinEffect.CachedTransform.rotation);

            CoinPlusQuantity.gameObject.SetActive(true);

            CoinPlusQuantity.text = "+" + name;

            GiftIcon.scale = new Vector3(0.9f, 0.9f, 1f);
            _giftCachedTransform.localPosition = new Vector3(0f, -23f, _originalGiftLocalPosition.z);
            ItemName.gameObject.SetActive(false);
        }
        else
        {
            CoinPlusQuantity.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Lerps the gift from 3x to its original scale over 0.25 seconds of unscaled time, advancing
    /// ratio by deltaTime / 0.25 each frame (about 15 frames at 60 fps). Vector3.Lerp clamps, so an
    /// overshoot past 1 on the last frame still ends exactly on the original scale. It then enables
    /// the idle animator and, after two seconds, opens the gift unless it was already clicked.
    /// </summary>
    private IEnumerator ScaleGift()
    {
        Vector3 startScale = new Vector3(3, 3, 1f);
        Vector3 endScale = _originalGiftSpriteScale;
        float ratio = 0f;

        while (ratio < 1f)
        {
            yield return null;
            ratio += Time.unscaledDeltaTime / 0.25f;
            GiftIcon.scale = Vector3.Lerp(startScale, endScale, ratio);
        }

        Gift.GetComponent<UIAnimator>().enabled = true;

        yield return new WaitForSeconds(2f);

        if (!_alreadyClicked)
        {
            OnGiftClicked();
        }
    }

    void Awake()
    {
        // Chains the text ease-in after the pole's ease-in; OnDestroy removes this link.
        DescriptionPoleAnimator.OnShown = EaseInDescriptionText;

        _giftCachedTransform = Gift.transform;
        _originalGiftSpriteScale = GiftIcon.scale;
        _originalGiftLocalPosition = _giftCachedTransform.localPosition;
    }

    void OnDestroy()
    {
        DescriptionPoleAnimator.OnShown = null;
    }

    public void EaseInDescription()
    {
        DescriptionPoleAnimator.gameObject.SetActive(true);
        DescriptionTextAnimator.gameObject.SetActive(true);
        DescriptionPoleAnimator.EaseIn();
    }

    private void EaseInDescriptionText()
    {
        DescriptionTextAnimator.EaseIn();
    }

    protected override void OnShow()
    {
        base.OnShow();

        // Starting point for both of Update's timers.
        _showTime = Time.time;
    }

    void Update()
    {
        if (_isGift)
        {
            if (Time.time - _showTime >= DelayUntilAutoGiftOpen)
            {
                OnGiftClicked();
                // Restarting the timer gives the opened reward a full DelayUntilAutoRewardNext
                // seconds before the popup closes itself.
                _showTime = Time.time;
                _isGift = false;
            }
        }
        else
        {
            if (Time.time - _showTime >= DelayUntilAutoRewardNext)
            {
                OnNextClicked();
            }
        }
    }

    void OnGiftOpened()
    {
        // Unity's overloaded equality treats a destroyed component as null, so nothing is touched
        // if the view was destroyed during the 0.8-second delay.
        if (this != null)
        {
            Gift.SetActive(false);
            Icon.SetActive(true);
            NextButton.SetActive(true);
            Title.text = _title;

            if (!string.IsNullOrEmpty(_name))
            {
                if (_isMysteryBoxCoin)
                {
                    CoinPlusQuantity.gameObject.SetActive(true);
                    CoinPlusQuantity.text = "+" + _name;
                }
                else
                {
                    ItemName.text = _name;
                    ItemName.gameObject.SetActive(true);


                }
            }

            DescriptionTextMesh.text = _description;
            // The description text is always assigned, but the pole and text animate in only when
            // there is a description.
            if (!string.IsNullOrEmpty(_description))
            {
                EaseInDescription();
            }

            if (_isMysteryBox)
            {
                NewStamp.SetActive(false);
            }
            else
            {
                NewStamp.SetActive(true);
            }
        }
    }

    void OnGiftClicked()
    {
        if (!_alreadyClicked)
        {
            _giftOpeningEffect = FXHelper.Instance.GetOrCreateEffect("GiftOpening", false);
            FXHelper.Instance.PlayInstantEffect(_giftOpeningEffect, _giftCachedTransform.position + new Vector3(0, 0, -10), Quaternion.identity);

            GiftOpenCollider.enabled = false;
            _alreadyClicked = true;

            StartCoroutine(GiftAnimation());
        }
    }

    private IEnumerator GiftAnimation()
    {
        yield return new WaitForSeconds(0.8f);
        OnGiftOpened();

    }

    void OnNextClicked()
    {

        // Collecting a gift right after finishing the mini-map resets the mini-map state in
        // GameFlowManager and logs the collection with the unlock id.
        if (GameFlowManager.Instance.IsMiniMapComlpeted && _isGiftcopy)
        {
            GameFlowManager.Instance.IsMiniMapComlpeted = false;
            GameFlowManager.Instance.IsUserOnMiniMap = false;
            GameFlowManager.Instance.LastMiniLevelCompleted = 0;
            UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.MiniLevelRewardCollection(GameFlowManager.Instance.MiniWorldNumber, _id));
        }

        // Stops any effect still playing so it does not keep running after the popup closes.
        if (_giftOpeningEffect != null && _giftOpeningEffect.Fx.isPlaying)
        {
            _giftOpeningEffect.Fx.Stop();
        }
        if (_coinEffect != null && _coinEffect.Fx.isPlaying)
        {
            _coinEffect.Fx.Stop();
        }

        Close();
    }

    /// <summary>
    /// Back acts like the current main action: opening the gift, or moving on once it is open.
    /// </summary>
    public override void OnBack()
    {
        if (_isGift)
        {
            OnGiftClicked();
        }
        else
        {
            OnNextClicked();
        }
    }
}
