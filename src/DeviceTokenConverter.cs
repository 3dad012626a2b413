/*
 * Turns a device token's bytes into a string, either as uppercase hexadecimal (the default) or by
 * decoding them with the .NET text encoding that ConvertMode selects. Convert(string) parses
 * hexadecimal back into bytes and ignores the mode.
 */
using UnityEngine;
using System.Text;

public class DeviceTokenConverter
{
    public enum Mode
    {
        UTF7 = 0,
        UTF8 = 1,
        UTF32 = 2,
        Unicode = 3,
        ASCII = 4,
        Hexadecimal = 5
    }

    /// <summary>
    /// Hexadecimal is used unless the constructor or ConvertMode sets another mode.
    /// </summary>
    private Mode _mode = Mode.Hexadecimal;

    public DeviceTokenConverter()
    {
    }

    public DeviceTokenConverter(Mode convertMode)
    {
        this.ConvertMode = convertMode;
    }

    public Mode ConvertMode
    {
        get
        {
            return _mode;
        }
        set
        {
            _mode = value;
        }
    }

    public string Convert(byte[] token)
    {
        string ret;

        switch (_mode)
        {
            case Mode.Hexadecimal:
                ret = ConvertToHexString(token);
                break;

            case Mode.ASCII:
                ret = Encoding.ASCII.GetString(token);
                break;

            case Mode.UTF7:
                ret = Encoding.UTF7.GetString(token);
                break;

            case Mode.UTF8:
                ret = Encoding.UTF8.GetString(token);
                break;

            case Mode.UTF32:
                ret = Encoding.UTF32.GetString(token);
                break;

            case Mode.Unicode:
                ret = Encoding.Unicode.GetString(token);
                break;

            // Reached only for values outside the declared enum members, such as a cast integer.
            default:
                ret = string.Empty;
                break;
        }

        return ret;
    }

    public byte[] Convert(string token)
    {
        return ConvertToByteArray(token);
    }

    private string ConvertToHexString(byte[] token)
    {
        StringBuilder builder = new StringBuilder();

        // The two-char buffer is reused for every byte. Each byte yields exactly two chars, so
        // {0x1F, 0xA0} becomes "1FA0".
        char[] buffer = new char[2];
        for (int i = 0; i < token.Length; i++)
        {
            ByteToHexString(token[i], ref buffer);
            builder.Append(new string(buffer));
        }

        return builder.ToString();
    }

    private byte[] ConvertToByteArray(string token)
    {
        char[] buffer = new char[2];
        // The byte count rounds up for odd-length input. For example, "ABC" gives 2 bytes, and its
        // lone final 'C' is padded with '0' to become 0xC0.
        int length = token.Length / 2 + (token.Length % 2);
        byte[] result = new byte[length];
        for (int i = 0; i < token.Length; i += 2)
        {
            buffer[0] = token[i];

            if (i + 1 < token.Length)
            {
                buffer[1] = token[i + 1];
            }
            else
            {
                buffer[1] = '0';
            }

            // i / 2 maps each character pair to its byte index: chars 0-1 fill byte 0, chars 2-3
            // fill byte 1.
            HexStringToByte(buffer, ref result[i / 2]);
        }

        return result;
    }

    private void ByteToHexString(byte b, ref char[] buffer)
    {
        // The low nibble goes into the second char and the high nibble into the first, so 0x3C
        // becomes "3C".
        buffer[1] = HexValueToString((byte)(b & 0x0F));
        buffer[0] = HexValueToString((byte)((b & 0xF0) >> 4));
    }

    private void HexStringToByte(char[] buffer, ref byte b)
    {
        int lowNibble = 0;

        // Both callers pass a two-char buffer, so the low nibble is always read.
        if (buffer.Length > 1)
        {
            lowNibble = HexCharToInt(buffer[1]);
        }
        b = (byte)((HexCharToInt(buffer[0]) << 4) + lowNibble);
    }

    private char HexValueToString(byte value)
    {
        switch (value)
        {
            case 0: return '0';
            case 1: return '1';
            case 2: return '2';
            case 3: return '3';
            case 4: return '4';
            case 5: return '5';
            case 6: return '6';
            case 7: return '7';
            case 8: return '8';
            case 9: return '9';
            case 10: return 'A';
            case 11: return 'B';
            case 12: return 'C';
            case 13: return 'D';
            case 14: return 'E';
            case 15: return 'F';
        }

        // Nibble values are 0..15, so 'X' appears only for larger inputs.
        return 'X';
    }

    /// <summary>
    /// Only digits and uppercase A-F are recognised. Any other char, including lowercase letters,
    /// counts as 0, so "ff" parses to 0x00.
    /// </summary>
    private int HexCharToInt(char value)
    {
        switch (value)
        {
            case '0': return 0;
            case '1': return 1;
            case '2': return 2;
            case '3': return 3;
            case '4': return 4;
            case '5': return 5;
            case '6': return 6;
            case '7': return 7;
            case '8': return 8;
            case '9': return 9;
            case 'A': return 10;
            case 'B': return 11;
            case 'C': return 12;
            case 'D': return 13;
            case 'E': return 14;
            case 'F': return 15;
        }

        return 0;
    }
}
