/*
 * Adds its renderer to the LevelManager's background-fade list on Awake, when a LevelManager
 * exists.
 */
using UnityEngine;

public class FadeOutWithBackgroundItem : MonoBehaviour {
	public Renderer ItemRenderer;

	// Use this for initialization
	void Awake () {
		if(LevelManager.Instance)
		{
			LevelManager.Instance.ItemsToFadeOutWithBackground.Add(ItemRenderer);
		}
	}
}
