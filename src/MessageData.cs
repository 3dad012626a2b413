/*
 * Carries one inbox message (text, image and icon references, read and checked flags, a numeric
 * type and amount, an action with parameters, an end time in ticks and a friend id) and copies it
 * to and from the profile data bucket under short keys.
 */
using System;
using SellariaMiniJSON;


public class MessageData : PlayerProfileData
{
	/// <summary>
	/// Member values follow declaration order from zero, so inserting or reordering members shifts
	/// the number of every later member.
	/// </summary>
	public enum MessageType
	{
		Embedded,
		FromSwrve,
		FacebookLifeReceived,
		PushNotification,
		SlushReceived,
		ExtraLifeReceived,
		ExtraOhRefillReceived,
		ExtraTipRefillReceived,
		ExtraSmekRefillReceived,
		ExtraLucyRefillReceived,
		ExtraWheelSpinReceived,
		ExtraPigRefillReceived,
	}


	public string Id;
	public string Title;
	public string Message;
	public string ShortText;
	public string ImageUrl;
	public string SpriteIcon;
	public bool Checked;
	public bool Read;
	public int Type;
	public int Amount;
	public string ActionType;
	public string ActionParams;
	public long EndDateTick;
	public string FBFriendId;


	public MessageData()
	{
	}


	/// <summary>
	/// These keys must stay identical to the ones in GrabData, or written values no longer read
	/// back into the same fields.
	/// </summary>
	protected override void PutData()
	{
		Data.Put( "id", Id );
		Data.Put( "t", Title );
		Data.Put( "m", Message );
		Data.Put( "st", ShortText );
		Data.Put( "iu", ImageUrl );
		Data.Put( "si", SpriteIcon );

		Data.Put( "c", Checked );
		Data.Put( "r", Read );

		Data.Put( "ty", Type );
		Data.Put( "a", Amount );

		Data.Put( "act", ActionType );
		Data.Put( "acp", ActionParams );

		Data.Put( "edt", EndDateTick );
		Data.Put( "fbid", FBFriendId );
	}


	/// <summary>
	/// Mirrors PutData key by key, with empty strings, false and zero as the defaults.
	/// </summary>
	protected override void GrabData()
	{
		Id = Data.GrabString( "id", string.Empty );
		Title = Data.GrabString( "t", string.Empty );
		Message = Data.GrabString( "m", string.Empty );
		ShortText = Data.GrabString( "st", string.Empty );
		ImageUrl = Data.GrabString( "iu", string.Empty );
		SpriteIcon = Data.GrabString( "si", string.Empty );

		Checked = Data.GrabBool( "c", false );
		Read = Data.GrabBool( "r", false );

		Type = Data.GrabInt( "ty", 0 );
		Amount = Data.GrabInt( "a", 0 );

		ActionType = Data.GrabString( "act", string.Empty );
		ActionParams = Data.GrabString( "acp", string.Empty );

		EndDateTick = Data.GrabLong( "edt", 0 );
		FBFriendId = Data.GrabString( "fbid", string.Empty );
	}
}
