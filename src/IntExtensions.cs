public static class IntExtensions
{
	/// <summary>
	/// True when the value lies from min to max, both included.
	/// </summary>
	public static bool Between(this int value, int min, int max)
	{
		return value >= min && value <= max;
	}
}
