/*
 * Reads typed values out of string-keyed object dictionaries whose numbers are boxed as long or
 * double, returning a default when a key is absent or holds null. Dates are rebuilt from tick
 * counts, bitfields from base64 strings, and lists and dictionaries are converted element by
 * element. Profile data objects go both ways: each is serialized into its bucket's dictionary, or
 * a fresh instance is given a stored dictionary and deserialized.
 */
using System;
using System.Collections.Generic;


public class PersistentDataHelper
{
	public static float GetFloat( Dictionary<string, object> dictionary, string key, float defaultValue = 0.0f )
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				// An unboxing cast must name the exact boxed type, so long and double are each
				// unboxed as themselves first. A long passes through int, so values outside int
				// range are truncated before becoming float; any other boxed type throws
				// InvalidCastException.
				return value is long ? (int)(long)value : (float)(double)value;
			}
		}

		return defaultValue;
	}


	public static int GetInt( Dictionary<string, object> dictionary, string key, int defaultValue = 0 )
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				// A value boxed as anything but long, such as a double 3.5, throws on unbox; a
				// long beyond int range keeps only its low 32 bits.
				return (int)(long)value;
			}
		}

		return defaultValue;
	}


	public static bool GetBool( Dictionary<string, object> dictionary, string key, bool defaultValue = false )
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				// Accepts a boxed bool or a long, treating any nonzero long, such as 2, as true.
				return value is long ? (long)value != 0 : (bool)value;
			}
		}

		return defaultValue;
	}


	public static long GetLong( Dictionary<string, object> dictionary, string key, long defaultValue = 0 )
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				return (long)value;
			}
		}

		return defaultValue;
	}


	public static string GetString( Dictionary<string, object> dictionary, string key, string defaultValue = "" )
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				return (string)value;
			}
		}

		return defaultValue;
	}


	public static DateTime GetDateTime( Dictionary<string, object> dictionary, string key )
	{
		// -1 doubles as the "absent" marker, so stored ticks of -1 also read as DateTime.MinValue;
		// other negative ticks make the constructor throw.
		long ticks = GetLong( dictionary, key, -1L );
		if( ticks == -1L )
		{
			return DateTime.MinValue;
		}

		return new DateTime( ticks );
	}


	public static DateTime GetDateTime( Dictionary<string, object> dictionary, string key, DateTime defaultValue )
	{
		long ticks = GetLong( dictionary, key, -1L );
		if( ticks == -1L )
		{
			return defaultValue;
		}

		return new DateTime( ticks );
	}


	public static PersistentDataBitfield GetBitField( Dictionary<string, object> dictionary, string key, int minimalBitSize )
	{
		// A missing key yields an empty string, which is still passed to the bitfield created with
		// minimalBitSize.
		var base64String = GetString( dictionary, key, string.Empty );

		var bitField = new PersistentDataBitfield( minimalBitSize );
		bitField.SetFromBase64String( base64String );

		return bitField;
	}


	public static List<T> GetList< T >( Dictionary<string, object> dictionary, string key )
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				// A value that is not a List<object> becomes null through as, which
				// DeserializeList turns into an empty list.
				return DeserializeList< T >( value as List<object> );
			}
		}

		return new List< T >();
	}


	public static Dictionary<string, T> GetDictionary< T >( Dictionary<string, object> dictionary, string key )
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				return DeserializeDictionary< T >( value as Dictionary<string, object> );
			}
		}

		return new Dictionary<string, T>();
	}


	public static Dictionary<string, T> GetPlayerProfileDataDictionary< T >( Dictionary<string, object> dictionary, string key ) where T : PlayerProfileData, new()
	{
		object value;
		if( dictionary.TryGetValue( key, out value ) )
		{
			if( value != null )
			{
				return DeserializePlayerProfileDataDictionary<T>( value as Dictionary<string, object> );
			}
		}

		return new Dictionary<string, T>();
	}


	public static Dictionary<string, object> SerializePlayerProfileDataDictionary< T >( Dictionary<string, T> dictionary ) where T : PlayerProfileData
	{
		var serializedMap = new Dictionary<string, object>();

		foreach( var kvp in dictionary )
		{
			// Serialize refills each item's bucket first, so the map gets current field values
			// under the same keys as the input.
			kvp.Value.Serialize();
			serializedMap[ kvp.Key ] = kvp.Value.Data.Data;
		}

		return serializedMap;
	}


	private static Dictionary<string, T> DeserializePlayerProfileDataDictionary< T >( Dictionary<string, object> data ) where T : PlayerProfileData, new()
	{
		var deserializedMap = new Dictionary<string, T>();

		if( data != null )
		{
			foreach( var kvp in data )
			{
				var playerProfileData = new T();

				// A stored value that is not a string-keyed dictionary is assigned as null before
				// Deserialize runs.
				playerProfileData.Data.Data = kvp.Value as Dictionary<string, object>;
				playerProfileData.Deserialize();

				deserializedMap[ kvp.Key ] = playerProfileData;
			}
		}

		return deserializedMap;
	}


	private static List<T> DeserializeList< T >( List<object> data )
	{
		var deserializedList = new List<T>();
		
		if( data != null )
		{
			for( int i = 0; i < data.Count; i++ )
			{
				// Convert.ChangeType turns a boxed long 5 into int 5 for T of int, but unlike
				// GetInt it throws OverflowException for out-of-range values, and any failed
				// element aborts the whole read.
				deserializedList.Add( (T)Convert.ChangeType( data[ i ], typeof ( T ) ) );
			}
		}

		return deserializedList;
	}


	private static Dictionary<string, T> DeserializeDictionary< T >( Dictionary<string, object> data )
	{
		var deserializedMap = new Dictionary<string, T>();

		if( data != null )
		{
			foreach( var kvp in data )
			{
				deserializedMap.Add( kvp.Key, (T)Convert.ChangeType( kvp.Value, typeof( T ) ) );
			}
		}

		return deserializedMap;
	}
}
