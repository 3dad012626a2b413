/*
 * Serves as the base for the saved-state migrations, declaring which named states a migration
 * touches and its Migrate step. It also provides converters for the parser's raw values: a minimal
 * Base64 form of a bitfield, and float and bool reads from long, double or bool objects.
 */
using System.Collections.Generic;

public abstract class BasePreUpdate3Migration : IPersistentDataMigration
{
	public abstract List<string> InvolvedStateNames { get; }
	public abstract void Migrate(Dictionary<string, Dictionary<string, object>> data);

	protected string GetSerializedBitfieldFromBytes(byte[] bytes)
	{
		// Uses the same encoding as PersistentDataBitfield.ToMinimalBase64String. Padding is
		// dropped, leading AAAA groups (three zero bytes each) are removed, and a leftover AA or
		// AAA from one or two zero bytes becomes an empty string. Example: bytes 00 00 00 05 give
		// AAAABQ==, then BQ.
		string serialized = System.Convert.ToBase64String(bytes).TrimEnd('=');
		while (serialized.StartsWith("AAAA"))
		{
			serialized = serialized.Substring(4);
		}
		if (serialized == "AA" || serialized == "AAA")
		{
			serialized = string.Empty;
		}
		return serialized;
	}

	protected float GetFloatFromObject(object obj)
	{
		// Any other type, null included, gives 0.
		if (obj is long) { return (int)(long)obj; }
		if (obj is double) { return (float)(double)obj; }
		return 0f;
	}

	protected bool GetBoolFromObject(object obj)
	{
		if (obj is long) { return ((long)obj) == 0 ? false : true; }
		if (obj is bool) return (bool)obj;
		return false;
	}
}
