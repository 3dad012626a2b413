/*
 * Drives the skin material of a skinned mesh through timed cross-fades between mood materials.
 * Each frame, Update asks the GetWantedMood delegate for a target mood and stripe color. When a
 * wanted value differs from the stored one, ChangeMood or UpdateStripeColor loads the two private
 * working materials with fade endpoints and restarts the shared _time, _lerpRatio and
 * _fadeDuration timer. UpdateMoodColor then lerps the renderer's material between those endpoints
 * until the ratio passes 1. Awake creates the working materials, so it must run before any fade
 * starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoovMoodManager : MonoBehaviour
{
	/// <summary>
	/// The numeric values index MoodMaterials, so that list must hold a material for each mood in
	/// this order, up to Normal at index 5.
	/// </summary>
	public enum BoovMoods
	{
		Red = 0,
		Yellow = 1,
		Orange = 2,
		Blue = 3,
		Stripes = 4,
		Normal = 5
	}

	public class BoovMoodInfo
	{
		public BoovMoods Mood = BoovMoods.Normal;

		public Boov.Colors StripeColor = Boov.Colors.None;
	}

	[Serializable]
	public class ColorByBoovType
	{
		public Boov.Colors ColorName = Boov.Colors.None;

		public Color32 StripesColor = new Color32((byte)149, (byte)149, (byte)199, byte.MaxValue);
	}

	public SkinnedMeshRenderer SkinnedMeshRenderer;

	public Material MaterialQualityHigh;

	public Material MaterialQualityLow;

	public Material BaseStripeMaterial;

	public int SkinMaterialIndex;

	public List<Material> MoodMaterials = new List<Material>();

	public Color32 SkinBasicColor = new Color32((byte)149, (byte)149, (byte)199, byte.MaxValue);

	/// <summary>
	/// Lookup table read by GetRGB; the first entry whose ColorName matches is used.
	/// </summary>
	public ColorByBoovType[] ColorByBoov;

	private BoovMoods _currentMood;

	private Boov.Colors _currentStripeColor = Boov.Colors.None;

	private float _fadeDuration;

	private float _time;

	private float _lerpRatio;

	private Material _lerpMaterialStart;

	private Material _lerpMaterialEnd;

	/// <summary>
	/// Invoked every frame with no null check, so it must be assigned before the first Update.
	/// </summary>
	public System.Func<BoovMoodInfo> GetWantedMood;

	public BoovMoods CurrentMood
	{
		get
		{
			return _currentMood;
		}
	}

	public Boov.Colors CurrentStripeColor
	{
		get
		{
			return _currentStripeColor;
		}
	}

	private void Start()
	{
		SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].SetColor("_StripesColor", SkinBasicColor);
		SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].SetColor("_Color", SkinBasicColor);
	}

	private void Awake()
	{
		// These two instances are the fade endpoints; their shader and properties are overwritten
		// each time a fade starts.
		_lerpMaterialStart = UnityEngine.Object.Instantiate(MaterialQualityHigh);
		_lerpMaterialEnd = UnityEngine.Object.Instantiate(MaterialQualityHigh);
		SetSkinMaterial((!DeviceInfo.IsLowEndDevice()) ? MaterialQualityHigh : MaterialQualityLow);
		ResetMaterials();
	}

	private void Update()
	{
		UpdateMoodColor();
	}

	public void Reset()
	{
		_lerpRatio = 1f;
	}

	public void SetSkinMaterial(Material material)
	{
		Material[] sharedMaterials = SkinnedMeshRenderer.sharedMaterials;
		sharedMaterials[SkinMaterialIndex] = material;
		SkinnedMeshRenderer.sharedMaterials = sharedMaterials;
	}

	protected void ResetMaterials()
	{
		Material material = SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex];
		// If the current material does not use the stripes mood shader, the endpoints are seeded
		// from BaseStripeMaterial instead.
		if (BaseStripeMaterial != null && material.shader != MoodMaterials[(int)BoovMoods.Stripes].shader)
		{
			material = BaseStripeMaterial;
		}

		material.SetColor("_StripesColor", SkinBasicColor);
		material.SetColor("_Color", SkinBasicColor);
		// Starts a 0.2 s fade with identical endpoints, so the renderer settles on the reset
		// colors.
		_time = 0f;
		_lerpRatio = 0f;
		_fadeDuration = 0.2f;
		_lerpMaterialStart.shader = material.shader;
		_lerpMaterialStart.CopyPropertiesFromMaterial(material);
		_lerpMaterialEnd.shader = material.shader;
		_lerpMaterialEnd.CopyPropertiesFromMaterial(material);
		SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].shader = _lerpMaterialStart.shader;
		SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].CopyPropertiesFromMaterial(_lerpMaterialStart);
	}

	private void UpdateMoodColor()
	{
		BoovMoodInfo boovMoodInfo = GetWantedMood();
		ChangeMood(boovMoodInfo.Mood);
		UpdateStripeColor(boovMoodInfo.StripeColor);

		_time += Time.deltaTime;
		// The final lerp of a fade can use a ratio above 1, after which lerping stops until a new
		// fade resets the ratio. For example, with a 0.5 s fade and 0.2 s frames, the ratios are
		// 0.4, 0.8, 1.2, and then the lerps end.
		if (_lerpRatio <= 1f)
		{
			_lerpRatio = _time / _fadeDuration;
			SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].Lerp(_lerpMaterialStart, _lerpMaterialEnd, _lerpRatio);
		}
	}

	private void ChangeMood(BoovMoods newMood)
	{
		if (_currentMood == newMood)
		{
			return;
		}

		_currentMood = newMood;
		_time = 0f;
		_lerpRatio = 0f;
		// Returning to Normal fades over 1 s, and every other mood fades over 0.5 s.
		_fadeDuration = ((newMood != BoovMoodManager.BoovMoods.Normal) ? 0.5f : 1f);
		Material startMaterial = SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex];
		Material targetMaterial;

		// Leaving stripes for Normal targets BaseStripeMaterial rather than the Normal mood
		// material, so the stripes shader is kept.
		if (newMood == BoovMoods.Normal && BaseStripeMaterial != null && startMaterial.shader == MoodMaterials[(int)BoovMoods.Stripes].shader)
		{
			targetMaterial = BaseStripeMaterial;
		}
		else
		{
			targetMaterial = MoodMaterials[(int)newMood];
			if (newMood == BoovMoods.Stripes)
			{
				// Both ends get SkinBasicColor so that entering Stripes does not fade a stripe
				// color. These calls change the shared material assets themselves.
				targetMaterial.SetColor("_StripesColor", SkinBasicColor);
				targetMaterial.SetColor("_Color", SkinBasicColor);
				startMaterial.SetColor("_StripesColor", SkinBasicColor);
				startMaterial.SetColor("_Color", SkinBasicColor);
			}
		}

		// Material.Lerp only blends properties. When the shaders differ, the fade starts from
		// BaseStripeMaterial if the target uses the stripes shader, and otherwise from the Normal
		// mood material, not from the current one.
		if (targetMaterial.shader != startMaterial.shader)
		{
			if (BaseStripeMaterial != null && targetMaterial.shader == MoodMaterials[(int)BoovMoods.Stripes].shader)
			{
				startMaterial = BaseStripeMaterial;
			}
			else
			{
				startMaterial = MoodMaterials[(int)BoovMoods.Normal];
			}
		}

		_lerpMaterialStart.shader = startMaterial.shader;
		_lerpMaterialStart.CopyPropertiesFromMaterial(startMaterial);
		_lerpMaterialEnd.shader = targetMaterial.shader;
		_lerpMaterialEnd.CopyPropertiesFromMaterial(targetMaterial);
		// The renderer takes the start endpoint's shader and properties at once, so each fade
		// begins exactly at the start endpoint.
		SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].shader = _lerpMaterialStart.shader;
		SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].CopyPropertiesFromMaterial(_lerpMaterialStart);
	}

	private void UpdateStripeColor(Boov.Colors newColor)
	{
		// Stripe colors only apply in Stripes mood; in other moods the call returns without
		// recording the color.
		if (_currentMood != BoovMoods.Stripes)
		{
			return;
		}

		if (_currentStripeColor == newColor)
		{
			return;
		}

		_currentStripeColor = newColor;
		Material material = SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex];
		Material stripeMaterial = null;

		// Without BaseStripeMaterial or the stripes shader, the new color is still recorded but no
		// fade runs, so asking for that color again later also does nothing.
		if (BaseStripeMaterial != null && material.shader == MoodMaterials[(int)BoovMoods.Stripes].shader)
		{
			stripeMaterial = BaseStripeMaterial;
			if (stripeMaterial.shader != material.shader && BaseStripeMaterial != null && stripeMaterial.shader == MoodMaterials[(int)BoovMoods.Stripes].shader)
			{
				material = BaseStripeMaterial;
			}

			// The start endpoint captures the current colors before the material receives the new
			// ones, so the 0.4 s fade runs from the old stripe color to the new one.
			_lerpMaterialStart.CopyPropertiesFromMaterial(material);
			Color stripeColor = GetRGB(_currentStripeColor);
			_time = 0f;
			_lerpRatio = 0f;
			_fadeDuration = 0.4f;
			material.SetColor("_Color", SkinBasicColor);
			material.SetColor("_StripesColor", stripeColor);
			_lerpMaterialEnd.shader = material.shader;
			_lerpMaterialEnd.CopyPropertiesFromMaterial(material);
			SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].shader = _lerpMaterialStart.shader;
			SkinnedMeshRenderer.sharedMaterials[SkinMaterialIndex].CopyPropertiesFromMaterial(_lerpMaterialStart);
		}
	}

	public Color GetRGB(Boov.Colors c)
	{
		// Orange always comes from Boov.GetColorFromBoovColors; Yellow does too, but only when
		// color-blind mode is on.
		if ((HomePlayerProfile.Settings.ColorBlindOn && c == Boov.Colors.Yellow) || c == Boov.Colors.Orange)
		{
			return Boov.GetColorFromBoovColors(c);
		}

		if (ColorByBoov != null)
		{
			for (int i = 0; i < ColorByBoov.Length; i++)
			{
				if (ColorByBoov[i].ColorName == c)
				{
					return ColorByBoov[i].StripesColor;
				}
			}
		}

		// An unmatched color or a null table yields default(Color), with all four components zero.
		return default(Color);
	}
}
