/*
 * Asks the player about push notifications, stores the answer (given, denied or postponed) for the
 * permission set on the popup, then closes the popup.
 */
using AppPersistentDataPages;

public class NotificationConfirmationPopup : View
{
    public tk2dTextMesh DescriptionLabel;

    public PagePermissions.NotificationPermission NotificationPermission { get; set; }

    public string Description
    {
        set
        {
            // Writes the label only when the text actually changes.
            if (DescriptionLabel.text != value)
            {
                DescriptionLabel.text = value;
            }
        }
    }

    private void OnPermissionGiven()
    {
        // Sends the permission event at most once, guarded by a persisted flag, and only when the
        // service instance exists.
        if (SwrveService.Instance != null && !AppPersistentData.Permissions.PushNotificationsPermissionAsked)
        {
            SwrveService.Instance.SDK.NamedEvent("Swrve.push_notification_permission", null);
            AppPersistentData.Permissions.PushNotificationsPermissionAsked = true;
        }
        OnPermissionUpdated(PagePermissions.NotificationPermissionState.Given);
    }

    private void OnPermissionDenied()
    {
        OnPermissionUpdated(PagePermissions.NotificationPermissionState.Denied);
    }

    private void OnPermissionPostponed()
    {
        OnPermissionUpdated(PagePermissions.NotificationPermissionState.Postponed);
    }

    private void OnPermissionUpdated(PagePermissions.NotificationPermissionState state)
    {
        // With None no state is stored, but the popup still closes.
        if (NotificationPermission != PagePermissions.NotificationPermission.None)
        {
            AppPersistentData.Permissions.SetNotificationPermissionsState(NotificationPermission, state);
        }

        Close();
    }
}
