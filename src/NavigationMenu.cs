/*
 * Runs an animated circular menu: a toggle button expands or collapses a ring of option buttons,
 * and the whole menu slides toward the lower left while a popup view is showing. Awake records
 * where each button was placed and collapses everything, then coroutines drive the scale-in, the
 * open and close animation and the press squash. Flags shared between the click handlers and the
 * coroutines carry intent across frames, such as returning to the main menu after the closing
 * animation or opening achievements once login succeeds.
 */
using UnityEngine;
using System.Collections;

public class NavigationMenu : MonoBehaviour
{
    public GameObject MenuButton;
    public GameObject MenuOptions;
    public Transform CircleDonutTransform;

    public Transform[] IconTransforms;
    public Transform[] ButtonTransforms;

    public AnimationCurve InitialScaleCurve;
    public AnimationCurve OptXCurve;
    public AnimationCurve OptYCurve;

    public GamePlatformServicesData GameData;
    public tk2dSprite AchievementIcon;

    /// <summary>
    /// Scale that collapses the menu and option ring to nothing on X and Y while keeping Z at 1.
    /// </summary>
    private readonly Vector3 _zAxisVector = new Vector3(0, 0, 1);
    /// <summary>
    /// Shared point every option button springs out from and collapses back into.
    /// </summary>
    private readonly Vector3 buttonsInitialPosition = new Vector3(0, 0, -0.2f);

    private bool _isOpen;
    private Transform _cachedTransform;
    private Transform _optTransform;
    private Transform _strokeTransform;
    /// <summary>
    /// Set while ToggleButtons runs; a restarted toggle reads it to resume from the current ring
    /// scale instead of from zero.
    /// </summary>
    private bool _toggleIsAnimating;
    private bool _goToMainMenu;
    private bool _showAchievementScreen;

    private Vector3 _defaultPosition;
    private Vector3 _hiddenPosition;
    private bool _popupState;

    /// <summary>
    /// Each option button's local position as placed, captured in Awake before the buttons are
    /// moved to the collapsed point; indexed like ButtonTransforms.
    /// </summary>
    private Vector3[] buttonsFinalPositions;
    private float _ratio;

    void Awake()
    {
        _optTransform = MenuButton.transform;
        _cachedTransform = transform;
        _strokeTransform = MenuOptions.transform;

        AchievementIcon.SetSprite("GameController");

        // Starting at zero X and Y scale lets InitialScaleUp grow the menu from nothing and leaves
        // the option ring closed.
        _cachedTransform.localScale = _zAxisVector;
        _strokeTransform.localScale = _zAxisVector;

        _defaultPosition = _cachedTransform.localPosition;
        // The hidden spot is 160 units left of and 160 units below the placed position; Update and
        // ToggleButtonVisibility slide between the two.
        _hiddenPosition = new Vector3(_defaultPosition.x - 160, _defaultPosition.y - 160, _defaultPosition.z);

        buttonsFinalPositions = new Vector3[ButtonTransforms.Length];

        for (int i = 0; i < ButtonTransforms.Length; i++)
        {
            buttonsFinalPositions[i] = ButtonTransforms[i].localPosition;
            ButtonTransforms[i].localPosition = buttonsInitialPosition;
        }

        StartCoroutine("InitialScaleUp");
        StartCoroutine("DisableAchievementsButton");
    }

    void Update()
    {
        // Spins the donut at -60 degrees per second, one full turn every 6 seconds.
        CircleDonutTransform.localEulerAngles = new Vector3(0, 0, CircleDonutTransform.localEulerAngles.z + Time.deltaTime * -360.0f / 6.0f);
        // The stored state flips only when the current view changes between popup and non-popup,
        // and the slide restarts toward the new target from wherever the menu is.
        if (_popupState != (ViewManager.Instance.CurrentView != null && ViewManager.Instance.CurrentView.Type == View.ViewTypes.Popup))
        {
            _popupState = !_popupState;
            StopCoroutine("ToggleButtonVisibility");
            StartCoroutine("ToggleButtonVisibility");
        }

        if (_popupState)
        {
            // Progress is rebuilt from the current X each frame, so the slide can resume from any
            // point: 40 units along the 160-unit path gives 0.25, plus this frame's share of a
            // 0.25 s run. Position is written only while the result stays below 1.
            _ratio = Mathf.Abs((_cachedTransform.localPosition.x - _defaultPosition.x) / (_hiddenPosition.x - _defaultPosition.x));
            _ratio += Time.deltaTime / 0.25f;
            if (_ratio < 1)
            {
                _cachedTransform.localPosition = Vector3.Lerp(_defaultPosition, _hiddenPosition, _ratio);
            }
        }
        else
        {
            _ratio = Mathf.Abs((_cachedTransform.localPosition.x - _hiddenPosition.x) / (_defaultPosition.x - _hiddenPosition.x));
            _ratio += Time.deltaTime / 0.25f;
            if (_ratio < 1)
            {
                _cachedTransform.localPosition = Vector3.Lerp(_hiddenPosition, _defaultPosition, _ratio);
            }
        }
    }

    private IEnumerator ToggleButtonVisibility()
    {
        float ratio = 0;

        Vector3 startVector = Vector3.zero;
        Vector3 endVector = Vector3.zero;

        if (_popupState)
        {
            startVector = _defaultPosition;
            endVector = _hiddenPosition;
        }
        else
        {
            startVector = _hiddenPosition;
            endVector = _defaultPosition;
        }

        // Starting from the fraction already covered means a reversal mid-slide takes only the
        // remaining share of 0.25 s.
        ratio = Mathf.Abs((_cachedTransform.localPosition.x - startVector.x) / (endVector.x - startVector.x));

        while (ratio < 1)
        {
            ratio += Time.deltaTime / 0.25f;
            _cachedTransform.localPosition = Vector3.Lerp(startVector, endVector, ratio);
            yield return null;
        }
    }

    private void OnMenuButtonClick()
    {
        // Stops the running toggle so two runs don't drive the ring at once; the new run picks up
        // from the current ring scale.
        if (_toggleIsAnimating)
        {
            StopCoroutine("ToggleButtons");
        }

        StartCoroutine("ToggleButtons", !_isOpen);
        StartCoroutine("ButtonClicked");
    }

    private void OnHomeClick()
    {
        // ToggleButtons reads the flag set below when it finishes, so the main menu reset waits
        // for the closing animation.
        Reset();
        _goToMainMenu = true;
    }

    private void OnOptionsClick()
    {
        ViewManager.Instance.ShowView("Settings", null);
    }

    private void OnHowToPlayClick()
    {
        HelpshiftManager.ContactUs showGoToUsScreen = HelpshiftManager.ContactUs.AfterViewingFAQ;
        // Players who have spent money always get the contact option; others get it only after
        // viewing the FAQ.
        if (HomePlayerProfile.Stats.TotalMoneySpent > 0)
        {
            showGoToUsScreen = HelpshiftManager.ContactUs.Always;
        }
        HelpshiftManager.Instance.ShowFAQSection("14", showGoToUsScreen);
    }

    private void OnLeaderboardClick()
    {
        // Remembers the request so AuthenticateSuccess opens the achievements screen once the
        // login started below succeeds.
        _showAchievementScreen = true;

        if (GamePlatformServicesManager.Instance.IsPlayerAuthenticated)
        {
            ShowAchievementsScreen();
        }
        else
        {
            GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess += AuthenticateSuccess;
            GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail += AuthenticateFailed;
            GamePlatformServicesManager.Instance.Login();
        }
    }

    private void ShowAchievementsScreen()
    {
        _showAchievementScreen = false;
        // Hands this menu's data to the manager before asking it to show achievements.
        GamePlatformServicesManager.Instance.SetGamePlatformServicesData(GameData);
        GamePlatformServicesManager.Instance.ShowAchievementsScreen();
    }

    private void OnMailClick()
    {

    }

    private void Reset()
    {
        StartCoroutine(ToggleButtons(false));
    }

    private IEnumerator ToggleButtons(bool activate)
    {
        bool wasAnimating = _toggleIsAnimating;
        _isOpen = activate;
        _toggleIsAnimating = true;

        float ratio = 0;

        // Resuming starts from the ring's current scale: opening from scale 0.4 starts at 0.4, and
        // closing from scale 0.4 starts at 0.6, so only the remainder animates.
        if (wasAnimating)
        {
            ratio = activate ? _strokeTransform.localScale.x : 1 - _strokeTransform.localScale.x;
        }

        Vector3 finalRotationVector= new Vector3(0, 0, 360);
        // Runs to 1.2 rather than 1 so that staggered buttons finish. Each button lags by 0.1 per
        // stagger step and Lerp clamps, so with three buttons the last one arrives at 1.2. One
        // unit of ratio takes 0.3 s.
        while (ratio < 1.2f)
        {
            ratio += Time.deltaTime / 0.3f;
            Vector3 newScale = activate ? Vector3.Lerp(Vector3.zero, Vector3.one, ratio) : Vector3.Lerp(Vector3.one, Vector3.zero, ratio);
            Vector3 newRotation = !activate ? Vector3.Lerp(finalRotationVector, Vector3.zero, ratio) : Vector3.Lerp(Vector3.zero, finalRotationVector, ratio);

            _strokeTransform.localScale = newScale;
            for (int i = 0; i < ButtonTransforms.Length; i++)
            {
                // Opening staggers from the first button and closing from the last, so buttons
                // leave in reverse order of arrival. IconTransforms must be at least as long as
                // ButtonTransforms.
                Vector3 newPosition = activate ? Vector3.Lerp(buttonsInitialPosition, buttonsFinalPositions[i], ratio - 0.1f * i) : Vector3.Lerp(buttonsFinalPositions[i], buttonsInitialPosition, ratio - 0.1f * (ButtonTransforms.Length - 1 - i));
                ButtonTransforms[i].localPosition = newPosition;
                IconTransforms[i].localEulerAngles = newRotation;
            }

            yield return null;
        }

        _toggleIsAnimating = false;
        // Acts on the home request from OnHomeClick only after the menu has fully closed.
        if (_goToMainMenu)
        {
            _goToMainMenu = false;
            GameFlowManager.Instance.ResetToMainMenu();
        }
    }

    private IEnumerator ButtonClicked()
    {
        float animTime = 0;
        
        // Yields before advancing, so the curves are sampled from the first frame's elapsed time
        // onward over 0.3 s; the last sample may pass 0.3.
        while (animTime < 0.3)
        {
            yield return null;
            animTime += Time.deltaTime;
            _optTransform.localScale = new Vector3(OptXCurve.Evaluate(animTime), OptYCurve.Evaluate(animTime), 1);
        }
    }

    private IEnumerator InitialScaleUp()
    {
        float animTime = 0;

        // Same pattern over 0.6 s, applying one curve to both X and Y of the whole menu.
        while (animTime < 0.6)
        {
            yield return null;
            animTime += Time.deltaTime;
            _cachedTransform.localScale = new Vector3(InitialScaleCurve.Evaluate(animTime), InitialScaleCurve.Evaluate(animTime), 1);
        }
    }

    private void AuthenticateSuccess()
    {
        // Records the successful login before showing any requested screen.
        AppPersistentData.General.LoggedAutoGamePlatform = true;
        if (_showAchievementScreen)
        {
            ShowAchievementsScreen();
        }
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess -= AuthenticateSuccess;
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail -= AuthenticateFailed;
    }

    private void AuthenticateFailed(string message)
    {
        ViewManager.Instance.ShowGenericPopup(SellariaLocalization.Instance.GetValue("Achievements_List"), SellariaLocalization.Instance.GetValue("Purchase_Failure_1"), null, null);
        // Both outcome handlers remove both subscriptions, so a finished login attempt leaves no
        // handler behind for later logins.
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerSuccess -= AuthenticateSuccess;
        GamePlatformServicesManager.Instance.OnAuthenticatePlayerFail -= AuthenticateFailed;
    }


    private IEnumerator DisableAchievementsButton()
    {
        // Checks every frame until the disclaimer has been seen, so the age flag is read only
        // after that point.
        while (!AppPersistentData.General.IAPDisclaimerHasBeenSeen)
        {
            yield return null;
        }

        if (AppPersistentData.General.IsAgeMinor)
        {
            // Hides the first option button for minors.
            ButtonTransforms[0].gameObject.SetActive(false);
        }
    }
}
