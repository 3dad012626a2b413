/*
 * Shows one friend entry as a toggle button whose Selected setter keeps the checkmark in step with
 * the flag. SetSelected flips that flag and raises the matching static event, and
 * DownloadFBPicture asks the server manager to load a picture into the Picture renderer.
 */
using System;
using UnityEngine;

public class FriendButton : MonoBehaviour {

    /// <summary>
    /// These events are static, so one subscriber list is shared by every FriendButton instance.
    /// </summary>
    public static Action ButtonUnchecked;
    public static Action ButtonChecked;

    public GameObject Checkmark;
    public tk2dTextMesh FriendName;
    public Renderer Picture;

    public string FBId {
        get;
        set;
    }
    bool _selected = true;
    public bool Selected {
        get {
            return _selected;
        }

        set {
            _selected = value;
            Checkmark.SetActive(value);
        }
    }

    void SetSelected() {
        if(Selected) {
            Selected = false;
            if(ButtonUnchecked != null) {
                ButtonUnchecked();
            }
        } else {
            Selected = true;
            if(ButtonChecked != null) {
                ButtonChecked();
            }
        }
    }

    public void DownloadFBPicture(string url)
    {
        // A null or empty url is skipped, so Picture keeps whatever it already shows.
        if (!string.IsNullOrEmpty(url))
        {
            ServerCommandManager.Instance.GetFacebookPictureIntoTexture(url, ref Picture);
        }
    }
}
