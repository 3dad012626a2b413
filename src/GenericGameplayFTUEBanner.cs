/*
 * While enabled, fades the HUD background material from its current color toward a darker tint
 * over half a second and hides the HUD's top elements. On disable it sets the color to white
 * unless ResetBackgroundColorOnDisable is false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GenericGameplayFTUEBanner : GenericFTUEBanner
{
    private static readonly Color _kBackgroundColor = new Color(68.0f / 255.0f, 77.0f / 255.0f, 120.0f / 255.0f);
    private static readonly Color _kBackgroundColorFlorida = new Color(105.0f / 255.0f, 108.0f / 255.0f, 120.0f / 255.0f);

    private Material _backgroundMaterial;
    private Color _originalColor = Color.white;
    private bool _resetBackgroundColorOnDisable = true;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Renderer.material returns the renderer's own instance, so tinting does not alter the
        // shared asset.
        _backgroundMaterial = GameHUD.Instance.Background.GetComponent<Renderer>().material;

        _originalColor = _backgroundMaterial.GetColor("_Color");

        Color newColor = _kBackgroundColor;
        // A different tint is used when the main texture is named Background02.
        if (_backgroundMaterial.mainTexture.name == "Background02")
        {
            newColor = _kBackgroundColorFlorida;
        }
        
        StartCoroutine(SetBackgroundColor(_originalColor, newColor));

        GameHUD.Instance.ShowTopElements(GameHUD.TopMenuState.None, false);
    }

    private void OnDisable()
    {
        if (_resetBackgroundColorOnDisable)
        {
            _backgroundMaterial.SetColor("_Color", Color.white);
        }
    }

    public bool ResetBackgroundColorOnDisable
    {
        get { return _resetBackgroundColorOnDisable; }
        set { _resetBackgroundColorOnDisable = value; }
    }

    private IEnumerator SetBackgroundColor(Color oldColor, Color newColor)
    {
        // Stops the HUD's own background lerp so it does not overwrite this fade.
        GameHUD.Instance.StopBackgroudLerping();

        float duration = 0.5f;
        float elapsedTime = 0;
        float ratio = 0;

        while(elapsedTime < duration)
        {
            // Yielding first applies the first color on the next frame; Color.Lerp clamps, so the
            // last step lands exactly on newColor.
            yield return null;

            elapsedTime += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            ratio = elapsedTime / duration;

            _backgroundMaterial.SetColor("_Color", Color.Lerp(oldColor, newColor, ratio));
        }
    }
}
