/*
 * Turns the credits animation on while the about view is shown and off when closed or first
 * awakened.
 */
using UnityEngine;

public class AboutMenu : View
{
    public Credits CreditAnimator;

    void Awake()
    {
        CreditAnimator.gameObject.SetActive(false);
        
        OnShown = (view) =>
        {
            CreditAnimator.gameObject.SetActive(true);
        };
        
        OnClosed = (view) =>
        {
            CreditAnimator.gameObject.SetActive(false);
        };
    }
}
