/*
 * Persists one timestamp, set to the current UTC time at creation, under key "t", reading it back
 * with DateTime.MinValue as default.
 */
using System;

internal class LifeGiftingData : PlayerProfileData
{
	public DateTime TimeStamp = DateTime.UtcNow;


	public LifeGiftingData()
	{
	}


	protected override void PutData()
	{
		Data.Put("t", TimeStamp);
	}


	protected override void GrabData()
	{
		TimeStamp = Data.GrabDateTime("t", DateTime.MinValue);
	}
}
