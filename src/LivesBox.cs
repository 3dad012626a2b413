/*
 * Shows the player's lives as a row of filler sprites. It subscribes to the profile's lives and
 * max-lives events in Start, recolours and shows or hides the sprites on each change, and
 * unsubscribes in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class LivesBox : MonoBehaviour
{
    public List<tk2dSprite> FillerSprites;
    public Color FilledColor; 
    public Color UnfilledColor; 
	
    private bool _fillerSpritesTranslated;

    void Start()
    {
        HomePlayerProfile.Player.OnLivesChanged += OnLivesChanged;
        HomePlayerProfile.Player.OnMaxLivesChanged += OnLivesChanged;
        // Draws the initial state. The argument is ignored because both counts are read from the
        // profile.
        OnLivesChanged(0);
    }
	
	void OnLivesChanged(int newValue)
	{
        AudioController.Play("sfx_ui_lives_get");
		
	    float translatingValue = 0.0f;
		
		// The flag makes the 10-unit shift happen once per crossing: max lives going from 5 to 6
		// moves the sprites up, 6 to 7 does not, and going back to 5 moves them down.
		if (HomePlayerProfile.Player.MaxLives > 5 && !_fillerSpritesTranslated)
		{
			translatingValue = 10.0f;
			_fillerSpritesTranslated = true;
		}
		else if (HomePlayerProfile.Player.MaxLives <= 5 && _fillerSpritesTranslated)
		{
			translatingValue = -10.0f;
			_fillerSpritesTranslated = false;
		}
		
        for (int i = 0; i < FillerSprites.Count; i++)
        {
            FillerSprites[i].color = (i < HomePlayerProfile.Player.Lives) ? FilledColor : UnfilledColor;
            FillerSprites[i].gameObject.SetActive(i < HomePlayerProfile.Player.MaxLives);
			
			FillerSprites[i].transform.Translate(0.0f, translatingValue, 0.0f);
        }
    }

    public void BuyLives()
    {
        ViewManager.Instance.ShowView("BuyLivesMenu");
    }
	
	public void OnDestroy()
	{
		HomePlayerProfile.Player.OnLivesChanged -= OnLivesChanged;
        HomePlayerProfile.Player.OnMaxLivesChanged -= OnLivesChanged;
	}
}
