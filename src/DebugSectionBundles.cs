/*
 * Offers bundle download buttons and two bundle-manager commands in the debug menu. OnValueChanged
 * maps the pressed field's name to an action. CheckDownloadBundle downloads a bundle only when the
 * online manifest lists it and it is not already downloaded.
 */
using UnityEngine;
using System.Reflection;

public class DebugSectionBundles : DebugSection 
{
    [DebugAction]
    public System.Action World2Bundle;
    [DebugAction]
    public System.Action World3Bundle;
    [DebugAction]
    public System.Action World4Bundle;
    [DebugAction]
    public System.Action WheelOfSmekandSmek;

    [DebugAction]
    public System.Action ForceMaterialUpdate;

    [DebugAction]
    public System.Action ForceAutoDownloadUpdate;
    
    public override void OnValueChanged( FieldInfo fieldInfo )
    {
        // Case strings must equal the field names exactly; renaming a field leaves its button
        // doing nothing.
        switch( fieldInfo.Name )
        {
            case "World2Bundle":
                CheckDownloadBundle("World2");
                break;
            case "World3Bundle":
                CheckDownloadBundle("World3");
                break;
            case "World4Bundle":
                CheckDownloadBundle("World4");
                break;
            case "WheelOfSmekandSmek":
                CheckDownloadBundle("WheelOfSmek");
                break;
            case "ForceMaterialUpdate":
                BundleManager.UpdateAllLoadedMaterial( null );
                break;
            case "ForceAutoDownloadUpdate":
                BundleManager.ForceInit();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Example: World3 is downloaded when the online list is World2 and World3 and the downloaded
    /// list holds only World2. It is skipped if the online list is null, empty or lacks it, or if
    /// the downloaded list already has it.
    /// </summary>
    void CheckDownloadBundle( string bundleName )
    {
        if( string.IsNullOrEmpty( bundleName ) )
        {
            return;
        }
        //Check if bundle exists in the online manifest
        string[] onlineMasters = BundleManager.DEBUG_GetAllPotentialMasterBundleList();
        if( onlineMasters == null || onlineMasters.Length == 0 )
            return;
        System.Collections.Generic.List<string> listOnlineMasters = new System.Collections.Generic.List<string>(onlineMasters);
        if( listOnlineMasters.Contains( bundleName ) == false )
            return;
        //Check if bundle is already downloaded
        string[] allDownloaded = BundleManager.DEBUG_GetAllDownloadedMasterBundleList();
        // A null downloaded list counts as nothing downloaded.
        if( allDownloaded != null )
        {
            for( int i = 0; i < allDownloaded.Length; i++ )
            {
                if( allDownloaded[i] == bundleName )
                    return;
            }
        }

        BundleManager.DownloadBundle( bundleName, null );
    }

}
