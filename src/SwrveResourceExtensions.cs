using Swrve.ResourceManager;

/// <summary>
/// SwrveResource extensions.
/// </summary>
public static class SwrveResourceExtensions
{
    /// <summary>
    /// Gets the uid of the resource.
    /// </summary>
    /// <returns>The uid, or null if not found.</returns>
    public static string GetUid(this SwrveResource res)
    {
        // The uid is trimmed so that stray spaces do not break prefix or id matching.
        string uid;
        if (res.TryGetAttribute("uid", null, out uid))
        {
            return uid.Trim();
        }
        return null;
    }

    /// <summary>
    /// Gets the resource class.
    /// </summary>
    /// <returns>The resource class, or null if not found.</returns>
    public static string GetResourceClass(this SwrveResource res)
    {
        string resourceClass;
        if (res.TryGetAttribute("item_class", null, out resourceClass))
        {
            return resourceClass;
        }
        return null;
    }

    /// <summary>
    /// Tries to get an attribute. This method applies a common pattern we used for SwrveResource, which treat
    /// empty values (empty string, '#DEFAULT#') as 'not found' and forces the usage of a default value instead.
    /// </summary>
    /// <returns><c>true</c>, if we had an exact match of the requested key, <c>false</c> if we fallbacked to the default value.</returns>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    /// <param name="value">Value.</param>
    /// <typeparam name="T">The requested type.</typeparam>
    public static bool TryGetAttribute<T>(this SwrveResource res, string key, T defaultValue, out T value)
    {
        // The lookup is done as a string first, to spot empty or "#DEFAULT#" values before any
        // typed conversion.
        string rawValue = res.GetAttribute(key, string.Empty).Trim();
        // Blank and "#DEFAULT#" count as missing; e.g. "  #DEFAULT# " falls back to the default
        // and returns false.
        if (string.IsNullOrEmpty(rawValue) || rawValue == BaseABTestingDataHandler.kDefaultValue)
        {
            value = defaultValue;
            return false;
        }
        else
        {
            // A second, typed lookup converts the raw value into T; the trimmed string is used
            // only for the check above.
            value = res.GetAttribute(key, defaultValue);
            return true;
        }
    }
}
