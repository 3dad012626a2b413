using UnityEngine;

/// <summary>
/// Shorthands for localized texts and Unity vectors.
/// </summary>
public static class WUnityExtensions
{
	/// <summary>
	/// The text of the key in the current language, with the arguments put in its {0}, {1}... places.
	/// </summary>
	public static string Localize(this string key, params object[] args)
	{
		string text = SellariaLocalization.Instance.GetValue(key);
		return args.Length > 0 ? string.Format(text, args) : text;
	}

	public static Vector2 ToVector2(this Vector3 vector)
	{
		return new Vector2(vector.x, vector.y);
	}

	public static Vector3 ToVector3(this Vector2 vector)
	{
		return new Vector3(vector.x, vector.y, 0f);
	}
}
