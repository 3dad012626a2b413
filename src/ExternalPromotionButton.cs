/*
 * Shows the promotion button only when A/B testing data holds a promotion and the Swrve SDK has an
 * in-app message for the ShowPromotion trigger. This is checked once in Awake. A click logs that
 * trigger as an analytics event.
 */
using UnityEngine;

public class ExternalPromotionButton : MonoBehaviour
{
    void Awake()
    {
        UpdateVisibility();
    }

    void OnClick()
    {
        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.InAppMessageTrigger(Analytics.InAppMessageTrigger.Triggers.ShowPromotion));
    }

    private void UpdateVisibility()
    {
        if (Database.Instance.ABTestingData.Promotion != null && SwrveService.Instance.SDK.GetMessageForEvent(Analytics.InAppMessageTrigger.GetSwrveEventName(Analytics.InAppMessageTrigger.Triggers.ShowPromotion), null) != null)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Show()
    {
        // MapScreen's special-button slot is activated before the button itself, and Hide releases
        // it in the reverse order.
        MapScreen.Instance.ActivateSpecialButton(MapScreen.SpecialButtonsIndex.Promotion);
        gameObject.SetActive(true);
    }

    private void Hide()
    {
        gameObject.SetActive(false);
        MapScreen.Instance.DeactivateSpecialButton(MapScreen.SpecialButtonsIndex.Promotion);
    }
}
