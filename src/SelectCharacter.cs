/*
 * Drives the character selection screen: a carousel of character ids with a play button for
 * unlocked characters and a priced unlock button for locked ones. OnShow resets the highscore
 * banner and offers highscores or a Facebook prompt to non-minor players. It then selects the
 * current character, or index 0, and plays any forced unlock animation. Unlocking buys the
 * character, falling back to the coin store with one retry when that store closes. Close is
 * refused during an unlock animation, and the base close is handed to the slide-out transition.
 */
using System.Collections.Generic;

public class SelectCharacter : View
{
    private const string _kFacebookIconName = "Facebook2";
    private const string _kTrophyIconName = "Trophy";

    public tk2dTextMesh LabelTitle;
    public UnityEngine.Transform CharacterAnchor;

    public UnityEngine.GameObject NextButton;
    public UnityEngine.GameObject UnlockButton;
    public tk2dTextMesh UnlockButtonPrice;

    public Carousel Carousel;

    /// <summary>
    /// Order matches the carousel indices; every index the carousel reports is looked up in this
    /// list.
    /// </summary>
    public List<string> Characters = new List<string>();

    public UnityEngine.GameObject CharactersScreen;
    public UnityEngine.GameObject HighscoreBanner;
    public UnityEngine.GameObject HighscoreButton;
    public tk2dSprite HighscoresIcon;
    public UnityEngine.GameObject HighscoresButtonDots;
    public UnityEngine.GameObject FacebookIncentiveBanner;

    /// <summary>
    /// Whether the highscore banner is slid in; ToggleHighScores flips it and Close resets it to
    /// false.
    /// </summary>
    private bool _highscoresVisible = false;

    /// <summary>
    /// Uses the banner's current x and z with the y its slide-in transition starts from, so every
    /// show begins with the banner at that starting point.
    /// </summary>
    private UnityEngine.Vector3 _highscoresInitialPosition;

    public string Title
    {
        get
        {
            return LabelTitle.text;
        }
        set
        {
            LabelTitle.text = value;
        }
    }

    public int CurrentCharacterIndex
    {
        get
        {
            return Carousel.SelectedIndex;
        }
        set
        {
            // Assigns only on change, so the carousel is not set again to the index it already
            // has.
            if (Carousel.SelectedIndex != value)
            {
                Carousel.SelectedIndex = value;
            }
        }
    }

    public override void Init(ViewManager viewManager)
    {
        base.Init(viewManager);
        Carousel.OnSelectedIndexChanged += OnCharacterSelectedIndexChange;
        _highscoresInitialPosition = new UnityEngine.Vector3(HighscoreBanner.transform.localPosition.x, HighscoreBanner.GetComponent<TransitionSlideFromTop>().StartPositionY, HighscoreBanner.transform.localPosition.z);
    }

    private void OnCharacterSelectedIndexChange(int newIndex)
    {
        // Next is shown only for unlocked characters. The unlock button appears only for locked
        // characters that have a virtual-currency purchasable; its price reads as a white coin
        // icon followed by the formatted price in the coin colors.
        bool isCharacterUnlocked = HomePlayerProfile.Characters.IsCharacterUnlocked(Characters[newIndex]);

        var unlockButtonActive = false;
        NextButton.SetActive(isCharacterUnlocked);
        if (!isCharacterUnlocked)
        {
            PurchasablesData.VirtualCurrencyPurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(Characters[newIndex]) as PurchasablesData.VirtualCurrencyPurchasable;
            if (purchasable != null)
            {
                UnlockButtonPrice.text = HomeColors.GetInlineStyleString(UnityEngine.Color.white, UnityEngine.Color.white) + IconCharUtils.GetUnicodeFromIconName("icon_smekcoin") + HomeColors.GetInlineStyleString(HomeColors.CoinsTop, HomeColors.CoinsBottom) + SellariaLocalization.Instance.GetFormattedInt(purchasable.Price);
                unlockButtonActive = true;
            }
        }
        UnlockButton.SetActive(unlockButtonActive);
    }

    protected override void OnShow()
    {
        base.OnShow();

        HighscoreBanner.transform.localPosition = _highscoresInitialPosition;
        HighscoreBanner.SetActive(true);
        gameObject.SetActive(true);
        
        // Players flagged as minors never get the highscore button. Others logged into Facebook
        // see the banner; the rest get the Facebook button and, until they have logged in once,
        // the incentive banner.
        if (!AppPersistentData.General.IsAgeMinor)
        {
            if (ServerCommandManager.Instance.IsLoggedInFacebook())
            {
                // Close always leaves _highscoresVisible false, so this toggle slides the banner
                // in.
                ToggleHighScores();
                HighscoresIcon.SetSprite(_kTrophyIconName);
                HighscoreButton.SetActive(false);
                FacebookIncentiveBanner.SetActive(false);
            }
            else
            {
                HighscoresIcon.SetSprite(_kFacebookIconName);
                HighscoreButton.GetComponent<TransitionSlideFromSide>().StartEffect();
                if (!AppPersistentData.General.LoggedToFacebookOnce)
                    FacebookIncentiveBanner.SetActive(true);
                else
                    FacebookIncentiveBanner.SetActive(false);
            }
        }
        else
        {
            HighscoreButton.SetActive(false);
        }

        CharactersScreen.GetComponent<TransitionSlideFromTop>().StartEffect();

        // Falls back to index 0 when the game's selected character is not in the list, then jumps
        // there without animating.
        var selectedCharacterIndex = Characters.IndexOf(GameFlowManager.Instance.SelectedCharacter);
        if (selectedCharacterIndex != -1)
            CurrentCharacterIndex = selectedCharacterIndex;
        else
            CurrentCharacterIndex = 0;
       
        Carousel.MoveToSelectedIndexInstantly();

        PopupShown();
    }

    public override void Close()
    {
        //we don't let the user close the popup while in the middle of a character animation
        if (Carousel.IsShowingCharacterUnlockAnimation)
        {
            return;
        }

        if (!AppPersistentData.General.IsAgeMinor)
        {
            if (_highscoresVisible)
            {
                HighscoreButton.SetActive(false);
                HighscoreBanner.GetComponent<TransitionSlideToTop>().StartEffect();
            }
            else if (!GameFlowManager.Instance.SelectedLevel.isMiniMapLevel)
            {
                HighscoreButton.GetComponent<TransitionSlideToSide>().StartEffect();
            }
        }

        // Base close is passed to the slide-out effect instead of being called directly here.
        CharactersScreen.GetComponent<TransitionSlideToTop>().StartEffect(base.Close);
        _highscoresVisible = false;
    }

    private void PopupShown()
    {
        Carousel.DragCollider.enabled = true;

        // A character forced by progression gets its unlock animation as soon as the popup is
        // shown.
        string characterToPutForward = HomePlayerProfile.Progression.CharacterToForce;

        if (!string.IsNullOrEmpty(characterToPutForward))
        {
            Carousel.ShowCharacterUnlockAnimation(characterToPutForward, false);
        }
    }

    private void OnUnlockClicked()
    {
        TryUnlockCurrentCharacter();
    }

    private void OnCoinStoreClosed(View view)
    {
        view.OnClosed -= OnCoinStoreClosed;
        // Retries without prompting, so a balance that is still too low does not reopen the coin
        // store.
        TryUnlockCurrentCharacter(false);
    }

    /// <summary>
    /// Returns true only on a successful purchase. It then refreshes the buttons for the current
    /// index and plays the unlock animation for the newly bought character.
    /// </summary>
    private bool TryUnlockCurrentCharacter(bool promptForCoins = true)
    {
        PurchasablesData.VirtualCurrencyPurchasable purchasable = Database.Instance.PurchasablesData.GetPurchasableById(Characters[Carousel.SelectedIndex]) as PurchasablesData.VirtualCurrencyPurchasable;
        if (purchasable == null)
        {
            return false;
        }

        if (PurchasesManager.Instance.Purchase(purchasable))
        {
            OnCharacterSelectedIndexChange(CurrentCharacterIndex);
            Carousel.ShowCharacterUnlockAnimation(Characters[CurrentCharacterIndex], true);
            return true;
        }
        else if (promptForCoins)
        {
            CoinStore coinStore = ViewManager.Instance.ShowView("GetCoinsMenu") as CoinStore;
            coinStore.CloseWhenHasEnoughCoins(purchasable.Price);
            coinStore.OnClosed += OnCoinStoreClosed;
        }

        return false;
    }

    private void OnPlayClicked()
    {
        string character = Characters[Carousel.SelectedIndex];

        if (!HomePlayerProfile.Characters.IsCharacterUnlocked(character))
        {
            ViewManager.Instance.ShowGenericPopup(SellariaLocalization.Instance.GetValue("CharacterSelect_LockedCharacter_Title"), SellariaLocalization.Instance.GetValue("CharacterSelect_LockedCharacter_Body"));
            return;
        }

        GameFlowManager.Instance.SelectedCharacter = character;

        // One life is required; otherwise the lives store opens and this popup stays open.
        if (HomePlayerProfile.Player.HasEnoughLives(1))
        {
            Close();

            // If the character's master bundle is not downloaded, the download view opens in
            // character mode instead of entering the level.
            if (!BundleManager.IsMasterBundleDownloaded(character))
            {
                BundleData.CurrentDownloadMode = BundleData.DownloadMode.Character;
                ViewManager.Instance.ShowView("CDN_MoreLevel");
            }
            else
            {
                if (GameFlowManager.Instance.SelectedLevel.isMiniMapLevel)
                {
                    UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.MiniLevelStartEvent(GameFlowManager.Instance.SelectedLevel));
                }

                GameFlowManager.Instance.EnterSelectedLevel();
            }
        }
        else
        {
            ViewManager.Instance.ShowView("BuyLivesMenu");
        }
    }

    private void OnHighscoresClicked()
    {
        if (ServerCommandManager.Instance.IsLoggedInFacebook())
        {
            ToggleHighScores();
            HighscoreButton.GetComponent<TransitionSlideToSide>().StartEffect();
        }
        else
        {
            // When not logged in, the profile switch popup opens, and its close handler re-checks
            // the Facebook login.
            ViewManager.Instance.ShowView("PlayerProfileSwitchPopup", OnPlayerProfileSwitchPopupClosed);
        }
    }

    private void OnPlayerProfileSwitchPopupClosed(View view)
    {
        view.OnClosed -= OnPlayerProfileSwitchPopupClosed;
        OnLoginStatusChange(ServerCommandManager.Instance.IsLoggedInFacebook());
    }

    private void ToggleHighScores()
    {
        _highscoresVisible = !_highscoresVisible;
        if (_highscoresVisible)
        {
            HighscoreBanner.GetComponent<TransitionSlideFromTop>().StartEffect();
        }
        else
        {
            HighscoreButton.GetComponent<TransitionSlideFromSide>().StartEffect();
            HighscoreBanner.GetComponent<TransitionSlideToTop>().StartEffect();
        }
    }

    /// <summary>
    /// On success, switches the icon to the trophy and reruns OnHighscoresClicked, which then takes
    /// the logged-in branch.
    /// </summary>
    private void OnLoginStatusChange(bool success)
    {
        ServerCommandManager.Instance.OnLoginFacebook -= OnLoginStatusChange;
        if (success)
        {
            HighscoresIcon.SetSprite(_kTrophyIconName);
            OnHighscoresClicked();
        }
    }
}
