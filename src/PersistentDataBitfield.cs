/*
 * Stores bits in a growable byte list whose last byte holds bits 0 to 7, so growth inserts zero
 * bytes at the front and existing bit indices keep their meaning. Get and Set map a bit index to a
 * byte counted from the end. The Base64 methods give a padding-free, leading-zero-trimmed text
 * form that SetFromBase64String reads back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A helper class to emulate a bitfield backed by a varying sized storage.
/// </summary>
public class PersistentDataBitfield
{
	private List<byte> _bytes;

	public PersistentDataBitfield() : this(1) { }

	public PersistentDataBitfield(int initialBitSize)
	{
		// A bit size of 0 gives no bytes; the default constructor asks for one bit, which rounds
		// up to one byte.
		var byteCount = Mathf.CeilToInt(initialBitSize / 8f);
		_bytes = new List<byte>(byteCount);
		Extend(byteCount);
	}

	public int Size { get { return _bytes.Count * 8; } }

	public bool Get(int bitIndex)
	{
		var byteIndex = bitIndex >> 3; // same as divide by 8
		// Bits past the stored bytes read as false.
		if (byteIndex >= _bytes.Count) { return false; }
		var bitPosition = bitIndex & 7; // same as modulo 8
		return ((_bytes[_bytes.Count - byteIndex - 1] & (1 << bitPosition)) != 0);
	}
	public void Set(int bitIndex, bool value)
	{
		var byteIndex = bitIndex >> 3; // same as divide by 8
		var bitPosition = bitIndex & 7; // same as modulo 8
		if (byteIndex >= _bytes.Count)
		{
			// Clearing a bit past the end leaves storage as is, while setting one grows it.
			// Example: Set(10, true) on one byte grows storage to two bytes, and byte 0 gets 0x04.
			if (!value) { return; }
			Extend(byteIndex + 1);
		}
		if (value) { _bytes[_bytes.Count - byteIndex - 1] |= (byte)(1 << bitPosition); }
		else { _bytes[_bytes.Count - byteIndex - 1] &= (byte)~(1 << bitPosition); }
	}

	public bool SetFromBase64String(string value)
	{
		try
		{
			var previousSize = _bytes.Count;
			if (value == null) { value = string.Empty; }
			// Trimmed strings are re-padded with = to a multiple of four so
			// Convert.FromBase64String accepts them. A length with remainder 1 still fails and
			// returns false.
			if (value != string.Empty && value.Length % 4 != 0)
			{
				value = value.PadRight(value.Length + (4 - value.Length % 4), '=');
			}
			_bytes = new List<byte>(System.Convert.FromBase64String(value));
			// The decoded bytes are front-padded with zeros up to the previous byte count, so
			// storage never shrinks below its earlier size. If decoding throws, the old bytes
			// stay.
			Extend(previousSize);
		}
		catch (Exception)
		{
			return false;
		}
		return true;
	}

	public string ToMinimalBase64String()
	{
		// Uses the same trimming as BasePreUpdate3Migration.GetSerializedBitfieldFromBytes; an
		// all-zero field gives an empty string.
		var serialized = System.Convert.ToBase64String(_bytes.ToArray()).TrimEnd('=');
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


	public override string ToString()
	{
		string bitsText = string.Empty;
		for (var i = 0; i < _bytes.Count; ++i)
		{
			// Bytes print from the highest bit group to the lowest, each as eight binary digits
			// followed by a space.
			bitsText += System.Convert.ToString(_bytes[i], 2).PadLeft(8, '0') + " ";
		}
		return bitsText;
	}

	private void Extend(int byteCount)
	{
		// Zeros go in at index 0 so the low bits stay in the last byte; a count at or below the
		// current size does nothing.
		if (_bytes.Capacity < byteCount) { _bytes.Capacity = byteCount; }
		for (var i = _bytes.Count; i < byteCount; ++i)
		{
			_bytes.Insert(0, 0);
		}
	}
}
