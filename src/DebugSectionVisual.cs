/*
 * Exposes visual debug toggles whose values mirror the live scene. Each frame, Update reads the
 * FPS counter, the HUDs, the light's shadows, the current character's blob shadow and skin
 * material, and the static Boov effect flags into the fields. OnValueChanged writes a changed
 * field back to the scene, choosing the target by field name.
 */
using System.Reflection;
using UnityEngine;

public class DebugSectionVisual : DebugSection
{
	[DebugBool]
	public bool ShowFPS;
	[DebugBool]
	public bool ShowMemUsage;
	[DebugBool]
	public bool ShowHUD;
	[DebugBool]
	public bool ShowCharacter;
	[DebugAction]
	public System.Action AddMetalVFX;
	[DebugBool]
	public bool ShowDynamicShadows;
	[DebugBool]
	public bool ShowBlobShadow;
	[DebugBool]
	public bool ShowHighQualityOhShader;
	[DebugBool]
	public bool ShowVFX;
	[DebugBool]
	public bool ShowTextFX;
	
	/// <summary>
	/// Runs every frame, so each toggle shows what the scene really has even when something else
	/// changed it. A field whose object is missing keeps its last value.
	/// </summary>
	public void Update()
	{
		if (FPS.Instance != null)
		{
			ShowFPS = FPS.Instance.gameObject.activeInHierarchy;
		}
		if (GameHUD.Instance != null)
		{
			ShowHUD = GameHUD.Instance.gameObject.activeInHierarchy;
		}
		if (GameHUDPersp.Instance != null)
		{
			ShowCharacter = GameHUDPersp.Instance.gameObject.activeInHierarchy;
		}
		if (GameHUDPersp.Instance != null)
		{
			// Any shadow type other than None reads as on, while switching the toggle on sets Hard
			// shadows.
			ShowDynamicShadows = GameHUDPersp.Instance.DirectionLight.shadows != LightShadows.None;
		}
		if (LevelManager.Instance != null && LevelManager.Instance.CurrentCharacter != null)
		{
			ShowBlobShadow = LevelManager.Instance.CurrentCharacter.BlobShadow != null && LevelManager.Instance.CurrentCharacter.BlobShadow.gameObject.activeSelf;
		}
		if (LevelManager.Instance != null && LevelManager.Instance.CurrentCharacter as Oh != null)
		{
			// Counts as high quality only when material index 3 of the skinned mesh is the mood
			// manager's high-quality material.
			ShowHighQualityOhShader = (LevelManager.Instance.CurrentCharacter as Oh).SkinnedMeshRenderer.sharedMaterials[3] == (LevelManager.Instance.CurrentCharacter as Oh).MoodManager.MaterialQualityHigh;
		}
		ShowVFX = Boov.EffectEnabled;
		ShowTextFX = Boov.TextEffectEnabled;
	}
	
	public override void OnValueChanged(FieldInfo fieldInfo)
	{
		// Each case label must match its field name exactly, or a change to that field has no
		// effect.
		switch (fieldInfo.Name)
		{
		case "ShowFPS":
			if (FPS.Instance != null)
			{
				FPS.Instance.gameObject.SetActive(ShowFPS);
			}
			break;
		case "ShowMemUsage":
			break;
		case "ShowHUD":
			if (GameHUD.Instance != null)
			{
				GameHUD.Instance.gameObject.SetActive(ShowHUD);
			}
			break;
		case "ShowCharacter":
			if (GameHUDPersp.Instance != null)
			{
				GameHUDPersp.Instance.gameObject.SetActive(ShowCharacter);
			}
			break;
		case "ShowReflectiveGround":
			break;
		case "ShowDynamicShadows":
			if (GameHUDPersp.Instance != null)
			{
				GameHUDPersp.Instance.DirectionLight.shadows = (ShowDynamicShadows ? LightShadows.Hard : LightShadows.None);
			}
			break;
		case "ShowBlobShadow":
			if (LevelManager.Instance != null && LevelManager.Instance.CurrentCharacter != null && LevelManager.Instance.CurrentCharacter.BlobShadow != null)
			{
				LevelManager.Instance.CurrentCharacter.BlobShadow.gameObject.SetActive(ShowBlobShadow);
			}
			break;
		case "ShowHighQualityOhShader":
			if (LevelManager.Instance != null && LevelManager.Instance.CurrentCharacter as Oh != null)
			{
				Oh oh = LevelManager.Instance.CurrentCharacter as Oh;
				oh.MoodManager.SetSkinMaterial(ShowHighQualityOhShader ? oh.MoodManager.MaterialQualityHigh : oh.MoodManager.MaterialQualityLow);
			}
			break;
		case "AddMetalVFX":
			break;
		case "ShowVFX":
			// These Boov flags are static, but they are only written while GameHUDPersp exists.
			// Without it the change is dropped, and Update sets the field back from the flag.
			if (GameHUDPersp.Instance != null)
			{
				Boov.EffectEnabled = ShowVFX;
			}
			break;
		case "ShowTextFX":
			if (GameHUDPersp.Instance != null)
			{
				Boov.TextEffectEnabled = ShowTextFX;
			}
			break;
		}
	}
}
