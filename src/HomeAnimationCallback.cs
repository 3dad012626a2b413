/*
 * Receives string animation events: "HitWithStaff" goes to WheelOfSmekManager when one exists,
 * else to the level's current character if it is a Smek; other strings are ignored.
 */
using UnityEngine;

public class HomeAnimationCallback : MonoBehaviour
{
	private void CharacterEvent( string input )
	{
		if( string.IsNullOrEmpty( input ) )
		{
			return;
		}
		
		switch( input )
		{
		case "HitWithStaff":
			if( WheelOfSmekManager.Instance != null )
			{
				WheelOfSmekManager.Instance.SetHitOnHeadWithStaff();
			}
			else if( LevelManager.Instance != null )
			{
				Character currentCharacter = LevelManager.Instance.CurrentCharacter;
				if( currentCharacter != null )
				{
					Smek smek = currentCharacter as Smek;
					if( smek != null )
					{
						smek.SetHitOnHeadWithStaff();
					}
				}
			}
			break;
		}
	}
}
