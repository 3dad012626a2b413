/*
 * Stores an offer's added time and purchase count under keys "t" and "c", reading them back with
 * DateTime.MinValue and zero as defaults.
 */
using System;

internal class SpecialOfferData : PlayerProfileData
{
	public DateTime AddedTime;
	public int PurchaseCount;


	public SpecialOfferData()
	{
	}


	protected override void GrabData()
	{
		AddedTime = Data.GrabDateTime("t", DateTime.MinValue);
		PurchaseCount = Data.GrabInt("c", 0);
	}


	protected override void PutData()
	{
		Data.Put("c", PurchaseCount);
		Data.Put("t", AddedTime);
	}
}
