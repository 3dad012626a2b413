/*
 * Shows an update prompt with a spinning dot and a button that opens the download link. A forced
 * update hides the close button and makes back quit the app.
 */
using UnityEngine;

public class NewVersion : View
{
    public Transform DotTransform;
    public GameObject CloseButton;

    private bool _forcedUpdate;

    void Update()
    {
        // Dividing by the unscaled frame rate gives -180 degrees per second, e.g. -3 degrees per
        // frame at 60 fps.
        float framerate = 1 / (Time.unscaledDeltaTime);
        DotTransform.Rotate(Vector3.forward, (-360.0f / framerate) / 2.0f); 
    }

    public void ForceUpdate()
    {
        CloseButton.SetActive(false);
        _forcedUpdate = true;
    }

    private void OnNextButtonClick()
    {
         Application.OpenURL(BundleVersion.DownloadLink);
    }

    private void OnCloseButtonClick()
    {
        Close();
    }

    public override void OnBack()
    {
        if (_forcedUpdate)
        {
            Application.Quit();
        }
        else
        {
            base.OnBack();
        }
    }
}
