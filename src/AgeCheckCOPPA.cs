/*
 * Runs an age gate built from three snapping scroll lists for day, month and year. Awake registers
 * the singleton, puts placeholder labels on the three buttons, subscribes UpdateButton to each
 * list's snap event and builds the localized month-name lookup. Each snap copies the snapped
 * item's text onto its button and recomputes the age, which sets AgeValid and IsMinor for other
 * code to read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AgeCheckCOPPA : MonoBehaviour
{
    public tk2dUISnappableScrollableArea Days;
    public tk2dUISnappableScrollableArea Months;
    public tk2dUISnappableScrollableArea Years;
    public GameObject DayButton;
    public GameObject MonthButton;
    public GameObject YearButton;
    private tk2dTextMesh dayText;
    private tk2dTextMesh monthText;
    private tk2dTextMesh yearText;
    private bool _isMinor;
    private bool _ageValid;
    private int _chosenMonth;
    private Dictionary<String, int> _monthsToInt = new Dictionary<string, int>();
    static AgeCheckCOPPA sInstance;
    

    public static AgeCheckCOPPA Instance
    {
        get
        {
            return sInstance;
        }
    }

    public bool AgeValid
    {
        get
        {
            return _ageValid;
        }
    }

    public bool IsMinor
    {
        get
        {
            return _isMinor;
        }
    }
    

    void Awake()
    {

        sInstance = this;

        // CalculateAge compares button text against these same localized placeholders to tell
        // whether a field is still unset.
        DayButton.GetComponentInChildren<tk2dTextMesh>().text = SellariaLocalization.Instance.GetValue("AgeDate");
        MonthButton.GetComponentInChildren<tk2dTextMesh>().text = SellariaLocalization.Instance.GetValue("AgeMonth");
        YearButton.GetComponentInChildren<tk2dTextMesh>().text = SellariaLocalization.Instance.GetValue("AgeYear");

        dayText = DayButton.GetComponentInChildren<tk2dTextMesh>();
        monthText = MonthButton.GetComponentInChildren<tk2dTextMesh>();
        yearText = YearButton.GetComponentInChildren<tk2dTextMesh>();

        Days.OnSnappedUIItem += UpdateButton;
        Months.OnSnappedUIItem += UpdateButton;
        Years.OnSnappedUIItem += UpdateButton;

        GetMonthTexts();

        UnityService<AnalyticsService>.Instance.LogEvent(new Analytics.TutorialEvent("count_players_before_age_gate"));
        UnityService<AnalyticsService>.Instance.ForceSendQueuedAnalytics();
    }

    public void UpdateButton(tk2dUILayoutItem item)
    {
        GameObject snappedObject = item.gameObj;

        // Items with any other name update no button but still trigger a recompute.
        switch (snappedObject.name)
        {
            case "Day":
                dayText.text = snappedObject.GetComponentInChildren<tk2dTextMesh>().text;
                break;
            case "Month":
                monthText.text = snappedObject.GetComponentInChildren<tk2dTextMesh>().text;
                // The month number is stored separately because the button shows the localized
                // month name.
                _chosenMonth = VerifyMonth(monthText.text);
                break;
            case "Year":
                yearText.text = snappedObject.GetComponentInChildren<tk2dTextMesh>().text;
                break;
        }
        CalculateAge();
    }
    public int CalculateAge()
    {
        // Any button still showing its placeholder means the date is incomplete.
        if (dayText.text == SellariaLocalization.Instance.GetValue("AgeDate") || monthText.text == SellariaLocalization.Instance.GetValue("AgeMonth") || yearText.text == SellariaLocalization.Instance.GetValue("AgeYear"))
        {
            _ageValid = false;
            return -1;
        }

        DateTime today = DateTime.Today;
        int age = today.Year - yearText.text.ToInt();
        // Subtracts a year when the birthday has not come yet: on the 10th of month 3, a chosen
        // 20th of month 5 with a year difference of 14 gives 13.
        if (today.Month < _chosenMonth || (today.Month == _chosenMonth && today.Day < dayText.text.ToInt()))
        {
            age--;
        }
        // A birth year after the current year gives a negative age, treated as invalid.
        if (age < 0)
        {
            _ageValid = false;
            return -1;
        }
        _ageValid = true;
        // IsMinor keeps its previous value whenever the age is invalid.
        if (age < 13)
        {   
            _isMinor = true;
        }
        else
        {
            _isMinor = false;
        }
        return age;
    }


    private int VerifyMonth(string monthText)
    {
        int intMonth;
        // TryGetValue leaves 0 when the name is missing, so an unknown month text yields 0.
        _monthsToInt.TryGetValue(monthText, out intMonth);
        return intMonth;
    }

    private void GetMonthTexts()
    {
        // Keys for months 1 to 9 are zero-padded. Add throws if two months localize to the same
        // text.
        for (int i = 1; i <= 12; i++)
        {
            if (i < 10)
            {
                _monthsToInt.Add(SellariaLocalization.Instance.GetValue("AgeMonth0" + i), i);
                continue;
            }
            _monthsToInt.Add(SellariaLocalization.Instance.GetValue("AgeMonth" + i), i);
        }
    }
}
