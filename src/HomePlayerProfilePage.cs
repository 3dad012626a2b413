using System.Collections.Generic;
using SellariaMiniJSON;

/// <summary>
/// PlayerProfilePage implementation dedicated to the game
/// </summary>
public abstract class HomePlayerProfilePage : PlayerProfilePage
{
    #region Constructors

    public HomePlayerProfilePage()
    {
        Data = new PlayerProfileDataBucket();
    }

    #endregion

    #region Abstract API

    protected abstract void GrabData();
    protected abstract void PutData();

    #endregion

    #region Publics

    /// <summary>
    /// A null or empty Blob is read as "{}", so GrabData always sees a dictionary. Non-object JSON
    /// yields null through the "as" cast.
    /// </summary>
    public sealed override void Deserialize()
    {
        Data.Data = Json.Deserialize(!string.IsNullOrEmpty(Blob) ? Blob : "{}") as Dictionary<string, object>;
        GrabData();
    }

    public sealed override void Serialize()
    {
        // Data left from the previous serialization is cleared first, so keys PutData no longer
        // writes do not remain in the Blob.
        Data.ClearPreviouslyPutData();
        PutData();

        Blob = Json.Serialize(Data.Data);
    }

    #endregion

    #region Accessors

    protected PlayerProfileDataBucket Data { get; private set; }

    #endregion

    /// <summary>
    /// Saves only this page locally, into the profile that holds it: the pending one when this page
    /// is one of its pages, else the current one.
    /// </summary>
    protected void ForceLocalSave()
    {
        PlayerProfile pendingProfile = HomePlayerProfile.Instance.PendingLoadedProfile;
        PlayerProfile owner = pendingProfile != null && pendingProfile.Pages.Contains(this) ? pendingProfile : HomePlayerProfile.Instance.CurrentProfile;
        owner.SavePage(this, PlayerProfile.ProviderTypes.Local);
    }
}
