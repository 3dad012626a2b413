/*
 * Shows or hides a metal effect object and gives each renderer a material looked up by Boov color,
 * using the color-blind material when the player's setting is on. Show depends on ShouldBeShown,
 * which returns false, so only Hide and SetColors have an effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FeelingBoovieMetalVFX : MonoBehaviour
{
	[Serializable]
	public class MaterialByBoovColor
	{
		public UnityEngine.Material Materials;
		
		public UnityEngine.Material MaterialsColorBlind;
		
		public Boov.Colors ColorName = Boov.Colors.None;
	}
#region properties

	public List<UnityEngine.Renderer> Renderers = new List<UnityEngine.Renderer>();

	public List<FeelingBoovieMetalVFX.MaterialByBoovColor> MaterialTable = new List<FeelingBoovieMetalVFX.MaterialByBoovColor>();

#endregion

#region public methods

	public void Show()
	{
		if (this.ShouldBeShown())
		{
			base.gameObject.SetActive(true);
		}
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}

	public void SetColors(List<Boov.Colors> colors)
	{
		int colorIndex = 0;
		
		for (int i = 0; i < this.Renderers.Count; i++)
		{
			for (int j = 0; j < this.MaterialTable.Count; j++)
			{
				// Takes the first table entry whose color matches. If that entry has no regular
				// material, the renderer keeps its current one.
				if (this.MaterialTable[j].ColorName == colors[colorIndex])
				{
					if (this.MaterialTable[j].Materials != null)
					{
						this.Renderers[i].material = ((!HomePlayerProfile.Settings.ColorBlindOn) ? this.MaterialTable[j].Materials : this.MaterialTable[j].MaterialsColorBlind);
					}
					break;
				}
			}
			// Colors repeat across the renderers. With three renderers and two colors, the
			// renderers get colors 0, 1 and 0.
			colorIndex = (colorIndex + 1) % colors.Count;
		}
	}

#endregion

#region private methods

	private bool ShouldBeShown()
	{
		return false;
	}

#endregion
}
