/*
 * Popup shown at a progression gate: it offers to play the next challenge, to unlock the gate now
 * with coins, or to ask friends. Update redraws the challenge button every frame while the
 * profile's gate flag is set. It picks an active state, or a countdown state with the click
 * collider off, and shows both action buttons only while ProgressionGateManager says the gate
 * should not yet unlock. UnlockNow buys the unlock and, if that fails, opens the coin store and
 * retries the purchase when the store closes.
 */
using System;
using UnityEngine;

public class ProgressionGatePopup : View {
    public GameObject PlayNextChallengeButton;
    public GameObject UnlockGateNowButton;
    public tk2dTextMesh PlayNextChallengeTextMesh;
    public tk2dSlicedSprite PlayNextChallengeBackground;
    public tk2dSlicedSprite PlayNextChallengeStroke;
    public tk2dBaseSprite PlayNextChallengeCarIcon;
    public BoxCollider PlayNextChallengeCollider;
    public tk2dTextMesh PriceText;

    private float _timer;
    private PurchasablesData.VirtualCurrencyPurchasable _cachedPurchasable;
    /// <summary>
    /// The light palette marks the playable challenge button; the dark palette marks the waiting
    /// countdown state.
    /// </summary>
    private Color _lightBlueStroke = new Color(0, 0.67058825f, 0.9607843f, 1);
    private Color _darkBlueStroke = new Color(0, 0.3882353f, 0.54901963f, 1);
    private Color _lightBlueBackground = new Color(0.047058824f, 0.24705882f, 0.44313726f, 1);
    private Color _darkBlueBackground = new Color(0.02745098f, 0.13725491f, 0.24313726f, 1);
    private Color _darkCarColor = new Color(0.52156866f, 0.61960787f, 0.7176471f, 1);
    private Color _lightCarColor = Color.white;


    public override void Init(ViewManager viewManager) {
        base.Init(viewManager);
    }

    protected override void OnShow() {
        base.OnShow();
        // Looks the unlock price up on each showing; the text is a white coin icon followed by the
        // formatted price in coin colors.
        _cachedPurchasable = Database.Instance.PurchasablesData.GetPurchasableById("UnlockGateNowSoftCurrency") as PurchasablesData.VirtualCurrencyPurchasable;
        
        PriceText.text = HomeColors.GetInlineStyleString(Color.white, Color.white) + IconCharUtils.GetUnicodeFromIconName("icon_smekcoin") +
                HomeColors.GetInlineStyleString(HomeColors.CoinsTop, HomeColors.CoinsBottom) + SellariaLocalization.Instance.GetFormattedInt(_cachedPurchasable.Price);
    }
   
    private void Update() {
        _timer += Time.deltaTime;

        if(HomePlayerProfile.Progression.ProgressionGate) {
            PlayNextChallengeTextMesh.text = SellariaLocalization.Instance.GetValue("Progression_Gate_PlayNextChallenge");

            // Challenge 0 unlocked but not done makes the button active; challenge 1 not yet
            // unlocked shows its countdown and blocks clicks; any other case is active.
            if (HomePlayerProfile.Progression.IsSlushiousChallengeUnlocked(0) && !HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(0)) {
                PlayNextChallengeTextMesh.text = SellariaLocalization.Instance.GetValue("Progression_Gate_PlayNextChallenge");
                SetPlayNextChallengeButtonBackgroundColor(_lightBlueBackground, _lightBlueStroke, _lightCarColor);
                PlayNextChallengeCollider.enabled = true;
            }
            else if (!HomePlayerProfile.Progression.IsSlushiousChallengeUnlocked(1) && !HomePlayerProfile.Progression.IsSlushiousChallengeCompleted(1)) {
                SetDateTimeForNextChallenge(1);
                PlayNextChallengeCollider.enabled = false;
            }
            else {
                SetPlayNextChallengeButtonBackgroundColor(_lightBlueBackground, _lightBlueStroke, _lightCarColor);
                PlayNextChallengeCollider.enabled = true;
            }

            // Both buttons are visible only while VerifyIfGateShouldBeUnlocked returns false.
            bool hasEnoughPoints = !ProgressionGateManager.Instance.VerifyIfGateShouldBeUnlocked();
            PlayNextChallengeButton.SetActive(hasEnoughPoints);
            UnlockGateNowButton.SetActive(hasEnoughPoints);
        }
    }

    private void SetDateTimeForNextChallenge(int challengeIndex) {
        DateTime nextLevelDate = new DateTime(HomePlayerProfile.Progression.GetSlushiousChallengeUnlockDateTick(challengeIndex));
        // The stored tick value is compared with UtcNow; once it has passed, the challenge is
        // marked reached and the button gets the light palette.
        if (DateTime.UtcNow > nextLevelDate) {
            HomePlayerProfile.Progression.SetSlushiousChallengeReached(challengeIndex);
            PlayNextChallengeTextMesh.text = SellariaLocalization.Instance.GetValue("Progression_Gate_PlayNextChallenge");
            SetPlayNextChallengeButtonBackgroundColor(_lightBlueBackground, _lightBlueStroke, _lightCarColor);
        }
        else {
            TimeSpan timeLeft = nextLevelDate - DateTime.UtcNow;
            // TimeSpan.Hours excludes whole days, so 26 h 3 m 4 s left shows as 02:03:04.
            string timeRemaining = timeLeft.Hours.ToString("00") + ":" + timeLeft.Minutes.ToString("00") + ":" + timeLeft.Seconds.ToString("00");
            PlayNextChallengeTextMesh.text = string.Format(SellariaLocalization.Instance.GetValue("Progression_Gate_PlaySpecialLevel"), timeRemaining);
            SetPlayNextChallengeButtonBackgroundColor(_darkBlueBackground, _darkBlueStroke, _darkCarColor);
        }
    }

    private void SetPlayNextChallengeButtonBackgroundColor(Color backgroundColor, Color strokeColor, Color carColor) {
        PlayNextChallengeBackground.color = backgroundColor;
        PlayNextChallengeStroke.color = strokeColor;
        PlayNextChallengeCarIcon.color = carColor;
    }

    public void UnlockNow() {    
        if (PurchasesManager.Instance.Purchase(_cachedPurchasable, 1)) {
            OnUnlockedNow();
        }
        else {
            // Focus-loss animation is off only while the store opens, then re-enabled.
            _lostFocusTransition.EnableAnimation(false);
            CoinStore coinStore = ViewManager.Instance.ShowView("GetCoinsMenu") as CoinStore;
            _lostFocusTransition.EnableAnimation(true);
            // The store closes itself once the player has the price in coins; the purchase is
            // retried when it closes.
            coinStore.CloseWhenHasEnoughCoins(_cachedPurchasable.Price);
            coinStore.OnClosed += OnCoinsStoreClosed;
        }
    }

    protected void OnUnlockedNow() {
        if (MapScreen.Instance != null) {
            // The gate to hide is the last progression gate completed this session, and only when
            // a map screen exists.
            var gateMapElement = MapScreen.Instance.GetGateMapElement(GameFlowManager.Instance.LastCompletedProgressionGateIdThisSession);
            if (gateMapElement != null) {
                gateMapElement.HideGateOnMap(true);
            }
        }
        Close();
    }

    protected void OnCoinsStoreClosed(View view) {
        view.OnClosed -= OnCoinsStoreClosed;
        // If the retried purchase fails, the popup simply stays open.
        if (PurchasesManager.Instance.Purchase(_cachedPurchasable, 1)) {
            // Transitions are disabled so this popup closes without animating.
            _recoverFocusTransition.EnableAnimation(false);
            _closeTransition.EnableAnimation(false);
            OnUnlockedNow();
        }
    }

    private void OnUnlockNowClosed(View view) {
        view.OnClosed -= OnUnlockNowClosed;
        if((view as UnlockGateNowPopup).UnlockedGate) {
            _recoverFocusTransition.EnableAnimation(false);
            _closeTransition.EnableAnimation(false);
            Close();
        }
    }

    protected void AskFriends() {
        if (ServerCommandManager.Instance.IsLoggedInFacebook()) {
            DoAskFriends();
        }
        else {
            // The ask-friends popup opens once the login popup closes, whether or not login
            // succeeded.
            ViewManager.Instance.ShowView("PlayerProfileSwitchPopup", OnPlayerProfileSwitchPopupClosed);
        }
    }

    private void OnPlayerProfileSwitchPopupClosed(View view) {
        view.OnClosed -= OnPlayerProfileSwitchPopupClosed;
        DoAskFriends();
    }
    
    private void DoAskFriends() {
        ViewManager.Instance.ShowView("AskFriendsForSlushPopup");
    }
    
    protected void SlushiousChallenges() {
        ViewManager.Instance.ShowView("SlushiousChallengePopup");
    }
}
