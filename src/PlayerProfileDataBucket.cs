/*
 * Holds one profile's key/value map and manages both reading it out and writing it back. Grab
 * methods read a key through PersistentDataHelper, remember the default they were given, and
 * remove the key, so after a full read the map keeps only keys nobody asked for. Put overloads
 * convert values (bools to 1/0, dates to ticks, bitfields to a base64 string) and skip nulls and
 * empty collections. DoPut then drops any value equal to the default recorded for that key and
 * logs every key it writes. Grab calls must come before Put calls for that default check to apply.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class PlayerProfileDataBucket {
	private Dictionary<string, object> _data = new Dictionary<string, object>();
	private Dictionary<string, object> _defaultValues = new Dictionary<string, object>();
	/// <summary>
	/// Keys written by DoPut since the last ClearPreviouslyPutData or Data assignment; a key put
	/// twice appears twice.
	/// </summary>
	private List<string> _putKeys = new List<string>();
	
	public PlayerProfileDataBucket() { }
	
	public Dictionary<string, object> Data {
		get { return _data; }
		// Swapping in a new map drops the recorded defaults and the put-key log, since both
		// described the previous map's keys.
		set {
			_defaultValues.Clear();
			_putKeys.Clear();
			
			_data = value;
		}
	}

	public void Put(string key, object value) {
		if(value == null) {
			return;
		}
		
		DoPut(key, value);
	}

	public void Put(string key, ICollection value) {
		if(value == null) {
			return;
		}
		
		if(value != null && value.Count == 0) {
			return; //don't save empty collections
		}
		
		DoPut(key, value);
	}

	public void Put(string key, bool value) {
		DoPut(key, value ? 1 : 0);
	}

	public void Put(string key, DateTime value) {
		// Ticks is a long, so this resolves to the object overload and stores the date as a tick
		// count.
		Put(key, value.Ticks);
	}

	public void Put(string key, PersistentDataBitfield value) {
		if(value == null) {
			return;
		}
		
		var serializedBase64 = value.ToMinimalBase64String();
		
		if(string.IsNullOrEmpty(serializedBase64)) {
			return;
		}
		
		DoPut(key, serializedBase64);
	}

	public void PutPlayerProfileDataDictionary<T>(string key, Dictionary<string, T> value) where T : PlayerProfileData, new() {
		if(value.Count == 0) {
			return;
		}
		
		DoPut(key, PersistentDataHelper.SerializePlayerProfileDataDictionary(value));
	}

	public float GrabFloat(string key, float defaultValue = 0) {
		var data = PersistentDataHelper.GetFloat(Data, key, defaultValue);
		_defaultValues[key] = defaultValue;
		
		// Removing after reading leaves only unread keys in the map; a later Put of the same key
		// adds it back unless it equals the default.
		Data.Remove(key);
		return data;
	}

	public int GrabInt(string key, int defaultValue = 0) {
		var data = PersistentDataHelper.GetInt(Data, key, defaultValue);
		_defaultValues[key] = defaultValue;
		
		Data.Remove(key);
		return data;
	}

	public bool GrabBool(string key, bool defaultValue = false) {
		var data = PersistentDataHelper.GetBool(Data, key, defaultValue);
		_defaultValues[key] = defaultValue;
		
		Data.Remove(key);
		return data;
	}

	public long GrabLong(string key, long defaultValue = 0) {
		var data = PersistentDataHelper.GetLong(Data, key, defaultValue);
		_defaultValues[key] = defaultValue;
		
		Data.Remove(key);
		return data;
	}

	public string GrabString(string key, string defaultValue = "") {
		var data = PersistentDataHelper.GetString(Data, key, defaultValue);
		_defaultValues[key] = defaultValue;
		
		Data.Remove(key);
		return data;
	}

	public DateTime GrabDateTime(string key) {
		var data = PersistentDataHelper.GetDateTime(Data, key);
		_defaultValues[key] = DateTime.MinValue;
		
		Data.Remove(key);
		return data;
	}

	/// <summary>
	/// No default is recorded here, nor in the list and dictionary Grabs below, so a non-empty Put
	/// for these keys always writes.
	/// </summary>
	public PersistentDataBitfield GrabBitfield(string key, int minimalBitSize) {
		var data = PersistentDataHelper.GetBitField(Data, key, minimalBitSize);
		
		Data.Remove(key);
		return data;
	}

	public DateTime GrabDateTime(string key, DateTime defaultValue) {
		var data = PersistentDataHelper.GetDateTime(Data, key, defaultValue);
		_defaultValues[key] = defaultValue;
		
		Data.Remove(key);
		return data;
	}

	public List<T> GrabList<T>(string key) {
		var data = PersistentDataHelper.GetList<T>(Data, key);
		
		Data.Remove(key);
		return data;
	}

	public Dictionary<string, T> GrabDictionary<T>(string key) {
		var data = PersistentDataHelper.GetDictionary<T>(Data, key);
		
		Data.Remove(key);
		return data;
	}

	public Dictionary<string, T> GrabPlayerProfileDataDictionary<T>(string key) where T : PlayerProfileData, new() {
		var data = PersistentDataHelper.GetPlayerProfileDataDictionary<T>(Data, key);
		
		Data.Remove(key);
		return data;
	}

	public void ClearPreviouslyPutData() {
		for(var i = 0; i < _putKeys.Count; i++) {
			// Dictionary.Remove ignores absent keys, so duplicate or already-removed entries in
			// the log do no harm.
			Data.Remove(_putKeys[i]);
		}
		
		_putKeys.Clear();
	}

	public void Clear() {
		_defaultValues.Clear();
		Data.Clear();
	}

	private void DoPut(string key, object value) {
		object defaultValue;
		// Example: after GrabInt("vc") with default 0, Put("vc", 0) compares boxed 0 with boxed 0,
		// returns early, and the key stays out of the map.
		if(_defaultValues.TryGetValue(key, out defaultValue)) {
			if(defaultValue != null && defaultValue.Equals(value)) {
				return;
			}
		}
		
		_putKeys.Add(key);
		Data[key] = value;
	}
}
