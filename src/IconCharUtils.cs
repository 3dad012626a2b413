/// <summary>
/// Maps an icon name to a one-character string; unknown names return an empty string.
/// </summary>
public class IconCharUtils {
	public IconCharUtils() {
	}

	public static string GetUnicodeFromIconName(string iconName) {
		switch (iconName) {
			case "icon_smekcoin":
				return "\u05FB";
			default:
				return string.Empty;
		}
	}
}
