/*
 * Holds general player profile flags and strings (latest profile, login and platform flags,
 * disclaimer, minor age, splash flags, saved country code, a Facebook name) and persists them in
 * the inherited Blob as a flat JSON object with short keys. Setters call Unsync only when the new
 * value differs from the stored one. Deserialize reloads every field from Blob and Serialize
 * writes every field back, both using the same twelve keys. Adding a field means adding it to both
 * methods under the same key, with a default in Deserialize.
 */
namespace AppPersistentDataPages
{	
	public class PageGeneral : PlayerProfilePage
	{
		#region Properties
		public string LatestProfile
		{
			get { return _latestProfile; }
			set
			{
				// The first four setters call Unsync when the value differs and then assign every
				// time; the later setters assign only inside the check, with the same result.
				if (_latestProfile != value) { Unsync(); }
				_latestProfile = value;
			}
		}
		public bool LoggedFacebook
		{
			get { return _loggedFacebook; }
			set
			{
				if (_loggedFacebook != value) { Unsync(); }
				_loggedFacebook = value;
			}
		}
		public bool LoggedAutoGamePlatform
		{
			get { return _loggedAutoGamePlatform; }
			set
			{
				if (_loggedAutoGamePlatform != value) { Unsync(); }
				_loggedAutoGamePlatform = value;
			}
		}
		public bool PokeGooglePlay
		{
			get { return _pokeGooglePlay; }
			set
			{
				if (_pokeGooglePlay != value) { Unsync(); }
				_pokeGooglePlay = value;
			}
		}
		public bool IAPDisclaimerHasBeenSeen
		{
			get { return _IAPDisclaimerHasBeenSeen; }
			set { if(_IAPDisclaimerHasBeenSeen != value) { Unsync(); _IAPDisclaimerHasBeenSeen = value; } }
		}
		public bool IsAgeMinor
		{
			get { return _isAgeMinor; }
			set { if (_isAgeMinor != value) { Unsync(); _isAgeMinor = value; } }
		}
		public bool LoggedToFacebookOnce
		{
			get { return _loggedToFacebookOnce; }
			set { if(_loggedToFacebookOnce != value) { Unsync(); _loggedToFacebookOnce = value; } }
		}
		public bool LoggedToGamePlatformOnce
		{
			get { return _loggedToGamePlatformOnce; }
			set { if(_loggedToGamePlatformOnce != value) { Unsync(); _loggedToGamePlatformOnce = value; } }
		}
		public bool KnowQuadelioSplash
		{
			get { return false; }
			set { if(_knowShouldShowSplash != value) { Unsync(); _knowShouldShowSplash = value; } }
		}
		public bool IsQuadelioSplash
		{
			get { return _shouldShowSplash; }
			set { if(_shouldShowSplash != value) { Unsync(); _shouldShowSplash = value; } }
		}
		public string SavedCountryCode
		{
			get { return _savedCountryCode; }
			set { if(_savedCountryCode != value) { Unsync(); _savedCountryCode = value; } }
		}
		public string FBName
		{
			get { return _fbName; }
			set { if(_fbName != value) { Unsync(); _fbName = value; } }
		}
		#endregion //Properties

		#region PlayerProfilePage
		public override void Deserialize()
		{
			// A null or empty Blob is replaced by an empty JSON object so the parse has valid
			// input on a fresh profile.
			var blobString = !string.IsNullOrEmpty(Blob) ? Blob : "{}";
			var dictionary = SellariaMiniJSON.Json.Deserialize(blobString) as System.Collections.Generic.Dictionary<string, object>;
			_latestProfile = PersistentDataHelper.GetString(dictionary, "lp", string.Empty);
			_IAPDisclaimerHasBeenSeen = PersistentDataHelper.GetBool(dictionary, "pds", false);
			_isAgeMinor = PersistentDataHelper.GetBool(dictionary, "m", false);
			_loggedFacebook = PersistentDataHelper.GetBool(dictionary, "lfb", false);
			_loggedAutoGamePlatform = PersistentDataHelper.GetBool(dictionary, "lgc", false);
			// PokeGooglePlay is the only flag in this page whose default is true.
			_pokeGooglePlay = PersistentDataHelper.GetBool(dictionary, "pgp", true);
			_loggedToFacebookOnce = PersistentDataHelper.GetBool(dictionary, "lfbo", false);
			_loggedToGamePlatformOnce = PersistentDataHelper.GetBool(dictionary, "lgpo", false);
			_knowShouldShowSplash = PersistentDataHelper.GetBool(dictionary, "ksss", false);
			_shouldShowSplash = PersistentDataHelper.GetBool(dictionary, "sss", false);
			_savedCountryCode = PersistentDataHelper.GetString(dictionary, "scc", string.Empty);
			_fbName = PersistentDataHelper.GetString(dictionary, "fbn", string.Empty);
		}

		/// <summary>
		/// Writes all twelve fields, including unchanged ones, and replaces Blob with the JSON
		/// text. The key order differs from Deserialize, but only the key names matter for the
		/// round trip.
		/// </summary>
		public override void Serialize()
		{
			var dictionary = new System.Collections.Generic.Dictionary<string, object>();
			dictionary["lp"] = _latestProfile;
			dictionary["pds"] = _IAPDisclaimerHasBeenSeen;
			dictionary["m"] = _isAgeMinor;
			dictionary["lfb"] = _loggedFacebook;
			dictionary["lfbo"] = _loggedToFacebookOnce;
			dictionary["lgpo"] = _loggedToGamePlatformOnce;
			dictionary["ksss"] = _knowShouldShowSplash;
			dictionary["sss"] = _shouldShowSplash;
			dictionary["scc"] = _savedCountryCode;
            dictionary["fbn"] = _fbName;
			dictionary["lgc"] = _loggedAutoGamePlatform;
			dictionary["pgp"] = _pokeGooglePlay;

			Blob = SellariaMiniJSON.Json.Serialize(dictionary);
			return;
		}
		#endregion //PlayerProfilePage

		#region Private Members
		private string _latestProfile;
		private bool _loggedFacebook;
		private bool _loggedAutoGamePlatform;
		private bool _pokeGooglePlay;
		private bool _IAPDisclaimerHasBeenSeen;
		private bool _isAgeMinor;
		private bool _loggedToFacebookOnce;
		private bool _loggedToGamePlatformOnce;
		private bool _knowShouldShowSplash;
		private bool _shouldShowSplash;
		private string _savedCountryCode;
        private string _fbName;
		#endregion //Private Members
	}
}
