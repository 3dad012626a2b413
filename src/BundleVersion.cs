/*
 * Holds build constants and a download link. The link uses the database's DownloadLinkOverride
 * when an instance exists and the override is non-null, and otherwise falls back to the built-in
 * default.
 */
using System;
using UnityEngine;

public class BundleVersion
{
    public const string Version = "2.3.1";

    public const string MirrorsGameId = "YOUR_MIRRORS_GAME_ID";

    private const string kDefaultDownloadLink = "market://details?id=com.sellaria.homejam";
    
    public static string DownloadLink
    {
        get
        {
            if (Database.Instance != null && Database.Instance.ABTestingData.DownloadLinkOverride != null)
            {
                return Database.Instance.ABTestingData.DownloadLinkOverride;
            }
            return kDefaultDownloadLink;
        }
    }
}
