/*
 * Produces a blurred still of a camera's view for popups and pauses selected effects while one is
 * open. Each controller joins a static registry in Awake and keeps its camera object inactive.
 * Update watches the view state and, when a popup appears, renders the camera once through
 * BlurEffect into a new RenderTexture. That texture is handed to every MeshRenderer registered for
 * the controller's channel, then animations and particles are frozen. When the popup closes, those
 * renderers are hidden and everything resumes. The static methods route registration, scale
 * queries and refreshes to controllers by Channel.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlurController : MonoBehaviour 
{
    /// <summary>
    /// In AddMaterial and RemoveMaterial, All reaches every controller, while any other value, Any
    /// included, reaches only controllers whose CurrentChannel equals it.
    /// </summary>
    public enum Channel
    {
        Any,
        MainCamera,
        MapCamera,
        MainGameplay,
        WheelCamera,
        All = 10
    }

    BlurEffect _cachedBlur;

    public Channel     CurrentChannel;
    public GameObject[] ObjectToHide;
    public GameObject[] GameObjectToDeactivate;
    public GameObject CamObject;
    tk2dCamera _targetCamera;
    Camera _targetUnityCamera;
    bool _lastViewPopup = false;
    tk2dCameraResolutionOverride.AutoScaleMode _cameraScaleMode;
    List<MeshRenderer> _meshListToUpdate = new List<MeshRenderer>();
    RenderTexture _lastRenderTarget;

    #region singleton controller
    /// <summary>
    /// Controllers in Awake order, so GetCameraScale always answers from the first match.
    /// </summary>
    static List<BlurController> _instance = new List<BlurController>();
    /// <summary>
    /// Update acts only when this is All or equals the controller's own channel.
    /// </summary>
    static Channel CurrentManagerChannel = Channel.All;

    public static void SetBlurChannel(Channel ch)
    {
        CurrentManagerChannel = ch;
    }
	#endregion

    /// <summary>
    /// Needs CamObject to carry both tk2dCamera and Camera. The scale mode is read once, so later
    /// changes to the resolution override are not seen by GetCameraScale_Priv.
    /// </summary>
    void Awake()
    {
        _instance.Add(this);
        _targetCamera = CamObject.GetComponent<tk2dCamera>();
        _targetUnityCamera = CamObject.GetComponent<Camera>();
        _cachedBlur =_targetUnityCamera.gameObject.GetComponent<BlurEffect>();
        _cameraScaleMode = _targetCamera.CurrentResolutionOverride.autoScaleMode;
		
        if (_cachedBlur == null)
        {
            _cachedBlur = _targetUnityCamera.gameObject.AddComponent<BlurEffect>();
            _cachedBlur.blurShader = Shader.Find("Hidden/BlurEffectConeTap");
        }
		
		_cachedBlur.enabled = false;
        var oldBlur = _targetUnityCamera.gameObject.GetComponent<Blur>();

        if (oldBlur)
            oldBlur.enabled = false;

        // The camera stays inactive, so it never renders on its own and only draws inside
        // TakeScreenshotCamera.
        _targetUnityCamera.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (_instance.Contains(this))
        {
            _instance.Remove(this);
        }

        ReleaseLastRenderTarget();
    }

    void ReleaseLastRenderTarget()
    {
        if (_lastRenderTarget != null)
        {
            _lastRenderTarget.Release();
            Destroy(_lastRenderTarget);
            _lastRenderTarget = null;
        }
    }

    void Update()
    {
        if (_cachedBlur == null) return;

        if (CurrentManagerChannel != Channel.All &&
            CurrentManagerChannel != CurrentChannel)
            return;

        var viewPopup = IsViewPopUp();

        // Edge-triggered, so a popup that stays open is captured once rather than every frame, and
        // the closing branch runs once.
        if (viewPopup != _lastViewPopup)
        {
            _lastViewPopup = viewPopup;

            if (viewPopup)
            {
                TakeScreenshotCamera();
                MassProcess(true);
            }
            else
            {
                // The blurred quads are hidden before the scene resumes, because the still would
                // otherwise cover the live view.
                for (int i = 0; i < _meshListToUpdate.Count; ++i)
                {
                    if (_meshListToUpdate[i] != null)
                        _meshListToUpdate[i].enabled = false;
                }
                MassProcess(false);
            }
        }
    }

    /// <summary>
    /// True while the current view is a popup, or while any view is animating, and only if blur is
    /// enabled.
    /// </summary>
    bool IsViewPopUp()
    {
        return (ViewManager.Instance.CurrentView != null &&
                (ViewManager.Instance.CurrentView.Type == View.ViewTypes.Popup || ViewManager.Instance.IsAnimatingView()) &&
                ViewManager.Instance.EnableBlur);
    }

    /// <summary>
    /// Works on every controller regardless of channel. If a popup is showing, the quads are first
    /// hidden and effects resumed, then a fresh capture is taken. The capture and the pause happen
    /// even when no popup is showing.
    /// </summary>
    public static void RefreshScreenShot()
    {
        for (int i = 0; i < _instance.Count; ++i)
        {
            if (_instance[i].IsViewPopUp())
            {
                for (int j = 0; j < _instance[i]._meshListToUpdate.Count; ++j)
                    if (_instance[i]._meshListToUpdate[j] != null)
                        _instance[i]._meshListToUpdate[j].enabled = false;
                _instance[i].MassProcess(false);
            }
            _instance[i].TakeScreenshotCamera();
            _instance[i].MassProcess(true);
        }
    }

    /// <summary>
    /// The default Any only reaches controllers whose own channel is Any. A renderer can be added
    /// more than once, and each RemoveMaterial call removes one occurrence.
    /// </summary>
    public static void AddMaterial(MeshRenderer meshRenderer, Channel ch = Channel.Any)
    {
        for (int i = 0; i < _instance.Count; ++i)
        {
            if (ch == Channel.All || ch == _instance[i].CurrentChannel)
                _instance[i].AddMaterial_priv(meshRenderer);
        }
    }

    public static void RemoveMaterial (MeshRenderer meshRenderer, Channel ch = Channel.Any)
    {
        for (int i = 0; i < _instance.Count; ++i)
        {
            if (ch == Channel.All || ch == _instance[i].CurrentChannel)
                _instance[i].RemoveMaterial_priv(meshRenderer);
        }
    }

    void AddMaterial_priv(MeshRenderer meshRenderer)
    {
            _meshListToUpdate.Add(meshRenderer);
    }

    void RemoveMaterial_priv(MeshRenderer meshRenderer)
    {
        _meshListToUpdate.Remove(meshRenderer);
    }

    public void TakeScreenshotCamera()
    {
        var cachedScale = GetCameraScale(CurrentChannel);
        _targetUnityCamera.gameObject.SetActive(true);

        // The size comes from the camera scale. A new texture is created on every call and the
        // previous one is released once the materials point at the new one.
        var renderTarget = new RenderTexture((int)cachedScale.x, (int)cachedScale.y, 16, RenderTextureFormat.RGB565);

        // The active target is saved so the render can redirect output and then restore it for the
        // rest of the frame.
        var cache = RenderTexture.active;
        _targetUnityCamera.targetTexture = renderTarget;
        RenderTexture.active = renderTarget;

        var prevClear = _targetUnityCamera.clearFlags;
        _targetUnityCamera.clearFlags = CameraClearFlags.SolidColor;

        // Blur is enabled only around this manual render, so the camera's image is blurred only in
        // the capture.
        _cachedBlur.enabled = true;
        _targetUnityCamera.Render();
        _cachedBlur.enabled = false;

        _targetUnityCamera.clearFlags = prevClear;
        _targetUnityCamera.targetTexture = null;
        RenderTexture.active = cache;

        for (int i = 0; i < _meshListToUpdate.Count; ++i)
        {
            if (_meshListToUpdate[i] != null)
            {
                // Uses the first entry of materials, or material when that array is null or empty,
                // and sets its _MainTex to the capture.
                var mat = _meshListToUpdate[i].materials == null || _meshListToUpdate[i].materials.Length == 0 ? _meshListToUpdate[i].material : _meshListToUpdate[i].materials[0];
                _meshListToUpdate[i].enabled = true;
                if (mat != null)
                    mat.SetTexture("_MainTex", renderTarget);
            }
        }

        // The old texture is freed only after every material points at the new one.
        ReleaseLastRenderTarget();
        _lastRenderTarget = renderTarget;

        _targetUnityCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the first registered controller's scale when the manager channel is All and Any is
    /// asked, otherwise the first controller with that exact channel; Vector3.one if none matches.
    /// </summary>
    public static Vector3 GetCameraScale(Channel ch = Channel.Any)
    {
         for (int i = 0; i < _instance.Count; ++i)
         {
             if ((CurrentManagerChannel == Channel.All && ch == Channel.Any) ||
                  ch == _instance[i].CurrentChannel)
                 return _instance[i].GetCameraScale_Priv();
         }

        return Vector3.one;
    }

    /// <summary>
    /// Example: native 640x960 with FitHeight on a 1080x1920 screen keeps h at 960 and gives w =
    /// 960 * 0.5625 = 540. FitWidth keeps w at 640 and gives h ≈ 1137.8. Other modes return the
    /// native size.
    /// </summary>
    Vector3 GetCameraScale_Priv()
    {
        var h = _targetCamera.NativeResolution.y;
        var w = _targetCamera.NativeResolution.x;

        if (_cameraScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.FitHeight)
            w = h * (Screen.width / (float)Screen.height);
        else if (_cameraScaleMode == tk2dCameraResolutionOverride.AutoScaleMode.FitWidth)
            h = w * (Screen.height / (float)Screen.width);

        return new Vector3(w, h, 1);
    }

    /// <summary>
    /// With on set, playing particle systems pause, animator speeds drop to 0 and
    /// GameObjectToDeactivate entries turn off. With on cleared, every paused system plays again,
    /// even one paused by other code, every speed becomes 1, and the objects turn back on.
    /// </summary>
    public void MassProcess(bool on)
    {
        if (ObjectToHide != null &&
            ObjectToHide.Length > 0)
        {
            for (int i = 0; i < ObjectToHide.Length; ++i)
            {
                var parts = ObjectToHide[i].GetComponentsInChildren<ParticleSystem>();
                var anims = ObjectToHide[i].GetComponentsInChildren<Animator>();

                if (parts != null)
                {
                    if (!on)
                    {
                        for (int p = 0; p < parts.Length; p++)
                        {
                            if (parts[p].isPaused)
                                parts[p].Play();
                        }
                    }
                    else
                    {
                        for (int p = 0; p < parts.Length; p++)
                        {
                            if (parts[p].isPlaying)
                                parts[p].Pause();
                        }
                    }
                }

                if (anims != null)
                {
                    if (!on)
                    {
                        for (int p = 0; p < anims.Length; p++)
                        {
                            anims[p].speed = 1f;
                        }
                    }
                    else
                    {
                        for (int p = 0; p < anims.Length; p++)
                        {
                            anims[p].speed = 0f;
                        }
                    }
                }
            }
        }

        if (GameObjectToDeactivate != null &&
            GameObjectToDeactivate.Length > 0)
        {
            for (int i = 0; i < GameObjectToDeactivate.Length; ++i)
            {
                if (GameObjectToDeactivate[i] != null)
                    GameObjectToDeactivate[i].SetActive(!on);
            }
        }
    }
}
