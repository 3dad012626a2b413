/*
 * Maps a friend's id, name, avatar image URL and mirror-upload flag to and from the shared profile
 * data bucket under fixed keys, passing empty strings and false as defaults when reading.
 */
using SellariaMiniJSON;
using UnityEngine;

public class FriendData : PlayerProfileData
{
	public string 	Id;
	public string 	Name;
	public string 	AvatarImageUrl;
	public bool 	UploadedToMirror;

	public FriendData()
	{
	}

	protected override void PutData ()
	{
		Data.Put ( "ID", Id );
		Data.Put ( "Name", Name );
		Data.Put ( "Image", AvatarImageUrl );

		Data.Put ( "UploadedToMirror", UploadedToMirror );
	}

	protected override void GrabData ()
	{
		Id = Data.GrabString ( "ID", string.Empty );
		Name = Data.GrabString ( "Name", string.Empty );
		AvatarImageUrl = Data.GrabString ( "Image", string.Empty );

		UploadedToMirror = Data.GrabBool ( "UploadedToMirror", false );
	}
}
