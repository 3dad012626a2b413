/*
 * Keeps the special offers currently available to the player and drives a button that shows their
 * count and a countdown. Awake builds the lists and Start updates the button, so
 * SpecialOfferButton must be assigned before Start. Each frame, the lists are rebuilt if any timed
 * offer has run out. Otherwise, a lone timed offer has its countdown refreshed.
 */
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using UnityEngine;

public class SpecialOffersManager : MonoBehaviour {
	public SpecialOfferButton SpecialOfferButton;

	private static SpecialOffersManager       _instance;
	
	/// <summary>
	/// All available offers, sorted by weight. The second list holds only those that have an end
	/// time and drives timers and expiry checks.
	/// </summary>
	private readonly List<SpecialOffersData.SpecialOffer> _availableOffers = new List<SpecialOffersData.SpecialOffer>();
	private readonly List<SpecialOffersData.SpecialOffer> _availableOffersWithEndTime = new List<SpecialOffersData.SpecialOffer>();

	public static SpecialOffersManager Instance {
		get { return _instance; }
	}

	public List<SpecialOffersData.SpecialOffer> AvailableOffers {
		get { return _availableOffers; }
	}

	void Awake () {
		_instance = this;
		UpdateAvailableSpecialOffers();
	}

	void Start () {
		UpdateSpecialOfferButton();
	}

	private void UpdateAvailableSpecialOffers() {
		_availableOffers.Clear();
		_availableOffersWithEndTime.Clear();
	
		// With the feature disabled, both lists stay empty and the button shows zero offers.
		if (Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.ABTestedFeatures.SpecialOffers)) {
			for (int i = 0; i < Database.Instance.SpecialOffersData.SpecialOffers.Count; i++) {
				var specialOffer = Database.Instance.SpecialOffersData.SpecialOffers[i];
				if (SpecialOffersHelper.IsSpecialOfferAvailable(specialOffer)) {
					// Recording the added time the first time an offer is available starts its
					// TimeLimit countdown.
					HomePlayerProfile.SpecialOffers.UpdateSpecialOfferAddedTimeIfNeeded(specialOffer.Id);
					if (SpecialOffersHelper.HasOfferEndTime(specialOffer)) {
						_availableOffersWithEndTime.Add(specialOffer);
					}
					
					_availableOffers.Add(specialOffer);
				}
			}
		}
		
		// Sorts only the full list. Heavier weights come first: with weights 10 and 5, the
		// comparer returns 5 - 10 = -5, so 10 sorts first.
		_availableOffers.Sort(CompareSpecialOffersPriority);
	}

	private void UpdateSpecialOfferButton() {
		SpecialOfferButton.SetCount(_availableOffers.Count);
		
		// No timed offers gives an empty timer, one gives its countdown, and several give a
		// localized label.
		SpecialOfferButton.SetTimerText(_availableOffersWithEndTime.Count == 0 ? string.Empty :
			_availableOffersWithEndTime.Count == 1 ? FormatRemainingTime(SpecialOffersHelper.GetOfferRemainingTime(_availableOffersWithEndTime[0])) :
			SellariaLocalization.Instance.GetValue("SpecialOffer_LimitedTime"));
	}

	public void UpdateSpecialOffers() {
		UpdateAvailableSpecialOffers();
		UpdateSpecialOfferButton();
	}
	
	void Update () {
		if (IsOfferAvailabilityUpdateNeeded()) {
			UpdateSpecialOffers();
		} else {
			if (_availableOffersWithEndTime.Count == 1) {
				SpecialOfferButton.SetTimerText(FormatRemainingTime(SpecialOffersHelper.GetOfferRemainingTime(_availableOffersWithEndTime[0])));
			}
		}
	}

	private bool IsOfferAvailabilityUpdateNeeded()
	{
		for (int i = 0; i < _availableOffersWithEndTime.Count; i++) {
			// Remaining time is clamped at zero, so reaching zero means the offer has expired and
			// the lists need rebuilding.
			if (SpecialOffersHelper.GetOfferRemainingTime(_availableOffersWithEndTime[i]) <= TimeSpan.Zero) {
				return true;
			}
		}

		return false;
	}

	private int CompareSpecialOffersPriority(SpecialOffersData.SpecialOffer so1, SpecialOffersData.SpecialOffer so2) {
		return so2.Weight - so1.Weight;
	}
	
	private string FormatRemainingTime(TimeSpan remainingTime) {
		// Hours come from TotalHours, so they go past 24. For example, 1 day, 2 hours, 5 minutes
		// and 9 seconds formats as "26:05:09".
		return String.Format("{0:D2}:{1:D2}:{2:D2}", (int)remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds);
	}
}
