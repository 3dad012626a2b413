using System.Globalization;

public static class StringExtensions
{
	/// <summary>
	/// The whole number the text holds, or 0 when it holds none.
	/// </summary>
	public static int ToInt(this string text)
	{
		int value;
		int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}
}
