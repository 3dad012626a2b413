namespace Analytics
{
    /// <summary>
    /// Occurs when a given point of Login flow happens.
    /// </summary>
    public class LoginFlowEvent : IAnalyticsEvent
    {
        /// <summary>
        /// latest network connection result
        /// </summary>
        public bool IsNetworkReachable = true;

        /// <summary>
        /// was the login requested as Guest
        /// </summary>
        public bool LoggedAsGuest;

        /// <summary>
        /// was the login requested as FB login related to a relogin request
        /// </summary>
        public bool IsFBRelogin;

        /// <summary>
        /// was it a successful FB login
        /// </summary>
        public bool FBLoginSucceeded;

        /// <summary>
        /// was it a login validation with the Mirrors server
        /// </summary>        
        public bool MirrorsLoginSucceeded;

        /// <summary>
        /// did we fetch data from cloud successfully
        /// </summary>
        public bool CloudDataRetrieved;

        /// <summary>
        /// did we find any data from the cloud
        /// </summary>
        public bool IsCloudDataEmpty;

        /// <summary>
        /// checks whether there exists a FB Profile
        /// </summary>
        public bool FBProfileExisted;

        /// <summary>
        /// checks whether there exists an anonymous local user profile
        /// </summary>
        public bool LocalUserProfileExisted;

        /// <summary>
        /// was there an online-local data conflict
        /// </summary>
        public bool ConflictDetected;

        /// <summary>
        /// was profile updated with new cloud data
        /// </summary>
        public bool FBProfileUpdatedWithCloudData;

        /// <summary>
        /// Which option used to resolve login conflicts
        /// </summary>
        public HomePlayerProfile.ConflictResolution ConflictResolution;

        public LoginFlowEvent()
        {
        }

        /// <summary>
        /// Builds the name from the flags; e.g. online with a profile and no conflict but newer
        /// cloud data gives "Online_NoConflict_NewerCloudData".
        /// </summary>
        public string GetEventString()
        {
            string eventName = string.Empty;

            // A guest login stops here, and none of the other flags affect the name.
            if (LoggedAsGuest)
            {
                eventName += "Offline_LocalUser";
                return eventName;
            }

            if (CloudDataRetrieved)
            {
                eventName += "Online_";
                if (FBProfileExisted)
                {
                    if (ConflictDetected)
                    {
                        // None gives "UnresolvedConflict"; any value other than Local is
                        // reported as "KeepOnline".
                        eventName += ConflictResolution == HomePlayerProfile.ConflictResolution.None 
                                ? "UnresolvedConflict" : "Conflict_" + (ConflictResolution == HomePlayerProfile.ConflictResolution.Local?"KeepLocal":"KeepOnline");
                    }
                    else
                    {
                        eventName += "NoConflict";

                        // to track whether we have updated data from mirrors to profile or not
                        if (FBProfileUpdatedWithCloudData)
                        {
                            eventName += "_NewerCloudData";
                        }
                    }
                }
                else
                {
                    // Empty cloud data leads to a local-data or brand new profile name, otherwise
                    // the profile comes from cloud data.
                    eventName += IsCloudDataEmpty?
                        (LocalUserProfileExisted? "NewProfileFromLocalUserData" : "NewProfile"):
                        "NewProfileFromCloudData";
                }
            }
            else
            {
                // A failed cloud fetch is reported as offline even when the network is reachable.
                eventName += "Offline_";
                if (FBProfileExisted)
                {
                    eventName += "ExistingProfile";
                }
                else
                {
                    eventName += LocalUserProfileExisted ? "NewProfileFromLocalUserData" : "NewProfile";                    
                }
            }
            return eventName;
        }
    }
}
