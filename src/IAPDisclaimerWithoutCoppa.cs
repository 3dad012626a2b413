/// <summary>
/// Closing clears the minor flag and full privacy, records the disclaimer as seen and opens the
/// main menu.
/// </summary>
public class IAPDisclaimerWithoutCoppa : View
{
    public override void Close()
    {
        base.Close();
        
        HelpshiftManager.Instance.EnableFullPrivacy = false;
        AppPersistentData.General.IsAgeMinor = false;
        AppPersistentData.General.IAPDisclaimerHasBeenSeen = true;
        ViewManager.Instance.ShowView("MainMenu");
    }
}
