/*
 * Displays one leaderboard row: name, score and position labels, tinted circle parts, and a
 * give-life button shown only when that feature is enabled. A first-place icon can take the place
 * of the position background, and the row's id is the recipient when a life is sent.
 */
using UnityEngine;

public class UILeaderboardEntry : MonoBehaviour
{
	public tk2dTextMesh LabelName;
	public tk2dTextMesh LabelScore;
	public tk2dTextMesh LabelPosition;
	public GameObject	GiveLifeCircle;
	public tk2dSprite	GiveLifeIcon;
	public BoxCollider	GiveLifeCollider;
	
	public GameObject Image;
	
	public GameObject PositionBackGround;
	
	public tk2dClippedSprite[] CircleParts;

	public string FacebookId {get;set;}
	
	/// <summary>
	/// Each channel is divided by 255 to fit Unity's 0 to 1 color range.
	/// </summary>
	public static Color CurrentUserColor = new Color(0/ 255f,167/ 255f,237/ 255f);
	
	public static Color FirstPlaceColor = new Color(254/ 255f,227/ 255f,5/ 255f);

	private void Awake()
	{
		// The give-life circle's visibility is set once on wake from the feature check and is not
		// updated afterward.
		GiveLifeCircle.SetActive( Database.Instance.ABTestingData.IsFeatureEnabled(ABTestingData.Features.LifeGifting ) );
	}
	
	public void SetColor (Color newColor)
	{
		foreach ( var sprite in CircleParts)
		{
			sprite.color = newColor;
		}
	}
	
	public void SetFirstPlaceIcon ( GameObject FirstPlaceIcon )
	{
		// Moving the icon under the background's parent and copying its world position places it
		// exactly where the background was, before the background is hidden.
		FirstPlaceIcon.transform.parent = PositionBackGround.transform.parent;
		FirstPlaceIcon.transform.position = PositionBackGround.transform.position;
		
		PositionBackGround.SetActive(false);
		FirstPlaceIcon.SetActive(true);
	}
	
	private void SendLife ()
	{
		// The single id is wrapped in a list because the send call takes a list of recipients.
		System.Collections.Generic.List<string> playerIds = new System.Collections.Generic.List<string>();
		playerIds.Add( FacebookId );
		
		ServerCommandManager.Instance.SendLivesToFriends( playerIds );
	}
}
