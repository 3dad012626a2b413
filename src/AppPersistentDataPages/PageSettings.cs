/*
 * Keeps audio settings (music and sound toggles and volumes) and a legacy color-blind flag,
 * persisted in Blob as JSON with short keys. Setters call Unsync only on a change. The color-blind
 * flag has no setter and can only be cleared through SetDeprecatedColorBlindOnMigrated.
 */
namespace AppPersistentDataPages
{	
	public class PageSettings : PlayerProfilePage
	{
		#region Properties
		public bool MusicOn
		{
			get { return _musicOn; }
			set
			{
				if (_musicOn != value) { Unsync(); _musicOn = value; }
			}
		}
		public bool SoundOn
		{
			get { return _soundOn; }
			set
			{
				if (_soundOn != value) { Unsync(); _soundOn = value; }
			}
		}
		public float MusicVolume
		{
			get { return _musicVolume; }
			set
			{
				// The float comparison is exact, so any different value, however small the
				// difference, calls Unsync.
				if (_musicVolume != value) { Unsync(); _musicVolume = value; }
			}
		}
		public float SoundVolume
		{
			get { return _soundVolume; }
			set
			{
				if (_soundVolume != value) { Unsync(); _soundVolume = value; }
			}
		}
		public bool DeprecatedColorBlindOn
		{
			get { return _deprecatedColorBlindOn; }
		}
		#endregion //Properties

		#region PlayerProfilePage

		public override void Deserialize()
		{
			var blobString = !string.IsNullOrEmpty(Blob) ? Blob : "{}";
			var dictionary = SellariaMiniJSON.Json.Deserialize(blobString) as System.Collections.Generic.Dictionary<string, object>;
			// With no stored data, music and sound default to on at volume 1, and the color-blind
			// flag defaults to off.
			_musicOn = PersistentDataHelper.GetBool(dictionary, "m", true);
			_soundOn = PersistentDataHelper.GetBool(dictionary, "s", true);
			_musicVolume = PersistentDataHelper.GetFloat(dictionary, "mv", 1f);
			_soundVolume = PersistentDataHelper.GetFloat(dictionary, "sv", 1f);
			_deprecatedColorBlindOn = PersistentDataHelper.GetBool(dictionary, "c", false);
		}

		public override void Serialize()
		{
			var dictionary = new System.Collections.Generic.Dictionary<string, object>();
			dictionary["m"] = _musicOn;
			dictionary["s"] = _soundOn;
			dictionary["mv"] = _musicVolume;
			dictionary["sv"] = _soundVolume;
			// The legacy flag is still written, so once cleared it is stored as false.
			dictionary["c"] = _deprecatedColorBlindOn;
			Blob = SellariaMiniJSON.Json.Serialize(dictionary);
			return;
		}
		#endregion //PlayerProfilePage

		public void SetDeprecatedColorBlindOnMigrated()
		{
			// Only a true flag is cleared and triggers Unsync; calling this again does nothing.
			if (_deprecatedColorBlindOn)
			{
				_deprecatedColorBlindOn = false;
				Unsync();
			}
		}

		#region Private Members
		private bool _musicOn;
		private bool _soundOn;
		private float _musicVolume;
		private float _soundVolume;
		private bool _deprecatedColorBlindOn;
		#endregion //Private Members
	}
}
