/*
 * Base for records copied to and from a key-value bucket created per instance; Serialize clears
 * previously put data before PutData, Deserialize only calls GrabData.
 */
using SellariaMiniJSON;
using UnityEngine;


public abstract class PlayerProfileData 
{
	public PlayerProfileData()
	{
		Data = new PlayerProfileDataBucket();
	}

	public PlayerProfileDataBucket Data { get; private set; }

	public void Deserialize()
	{
		GrabData();
	}

	public void Serialize()
	{
		Data.ClearPreviouslyPutData();
		PutData();
	}

	protected abstract void GrabData();
	protected abstract void PutData();
}
