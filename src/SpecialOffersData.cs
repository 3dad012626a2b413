/*
 * Holds special offer definitions and indexes them by Id on enable; AddSpecialOffer extends both
 * the index and the list. Each offer parses its start and end date strings on first read and
 * caches the result.
 */
using System;
using System.Collections.Generic;

public class SpecialOffersData : DataPage
{
	[Serializable]
	public class SpecialOffer
	{
		public string Id = String.Empty;
		public string PurchasableId = String.Empty;
		public string Title = String.Empty;
		public string TitleLocalizationKey = String.Empty;
		public string Description = String.Empty;
		public string DescriptionLocalizationKey = String.Empty;
		public int MinimumLevel;

		[DateTimeString]
		public string StartDateString = String.Empty;
		
		[DateTimeString]
		public string EndDateString = String.Empty;
		
		public int PurchaseLimit = -1;
		public int TimeLimit = -1;
		public int Weight = 1;
		
		private DateTime? _startDate;
		
		public DateTime StartDate
		{
			get
			{
				// The nullable field is passed by ref so GetDate can store the parsed date in it.
				return GetDate(ref _startDate, ref StartDateString);
			}

			set
			{
				// Setting a date fills the cache directly, so the string is no longer parsed for
				// that property.
				_startDate = value;
			}
		}
		
		private DateTime? _endDate;
		
		public DateTime EndDate
		{
			get
			{
				return GetDate(ref _endDate, ref EndDateString);
			}

			set
			{
				_endDate = value;
			}
		}
		
		/// <summary>
		/// Parses only while the cache is empty and caches the outcome even when parsing fails, so
		/// an empty or unreadable string yields DateTime.MinValue from then on. Once cached, later
		/// edits to the string have no effect.
		/// </summary>
		public DateTime GetDate(ref DateTime? date, ref string strDate)
		{
			var dateTime = DateTime.MinValue;
			if (!date.HasValue)
			{
				DateTime.TryParse(strDate, out dateTime);
				date = dateTime;
			}
			
			return date.Value;
		}
	}
	
	public List<SpecialOffer> SpecialOffers = new List<SpecialOffer>();
	public int AutoAppearanceFrequency = 6 * 3600; // Seconds.  6 Hours.
	
	private Dictionary<string, SpecialOffer> _idToSpecialOfferMap;
	
	//---------------------------------------------------------------------
	//------------------------ Initialization -----------------------------
	//---------------------------------------------------------------------

	protected override void OnEnable()
	{
		base.OnEnable();
		
		_idToSpecialOfferMap = new Dictionary<string, SpecialOffer>();
		foreach (SpecialOffer specialOffer in SpecialOffers)
		{
			// Offers sharing an Id leave only the last one in the lookup.
			_idToSpecialOfferMap[specialOffer.Id] = specialOffer;
		}
	}
	
	//---------------------------------------------------------------------
	//------------------------- Public functions --------------------------
	//---------------------------------------------------------------------

	public SpecialOffer GetSpecialOfferById(string id)
	{
		SpecialOffer specialOffer = null;
		_idToSpecialOfferMap.TryGetValue(id, out specialOffer);

		return specialOffer;
	}
	
	//---------------------------------------------------------------------

	public void AddSpecialOffer(SpecialOffer specialOffer)
	{
		// Add throws on a duplicate or null Id before the list changes.
		_idToSpecialOfferMap.Add(specialOffer.Id, specialOffer);
		SpecialOffers.Add(specialOffer);
	}
}
