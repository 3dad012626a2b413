/*
 * Shows a rating by turning on each star in Stars whose 1-based position is at most the rating: a
 * rating of 2 with three stars lights the first two, anything at or above the count lights all of
 * them, and zero or less lights none.
 */
using UnityEngine;
using System.Collections.Generic;


public class StarRatingUI : MonoBehaviour {

   private int            _starRating;

   public List<StarUI>    Stars = new List<StarUI>();

   public int StarRating
   {
		get
		{
			return _starRating;
		}
		set
		{
			_starRating = value;
			for (int i = 0; i < Stars.Count; i++)
			{
				bool enableStar = _starRating >= i + 1;
				Stars[i].StarEnabled = enableStar;
			}
		}
   }

   
}
