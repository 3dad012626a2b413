using System.Collections.Generic;

/// <summary>
/// The current mini map (side map) event: its number, the gift given when it is completed, and the
/// level numbers it is made of.
/// </summary>
public class MiniMapActivationData : DataPage
{
	public int EventNo;
	/// <summary>
	/// Index into the mini level gift list; clamped by the reader.
	/// </summary>
	public int GiftID;
	/// <summary>
	/// Level numbers as strings ("300" is the asset "Level 300_LS").
	/// </summary>
	public List<string> LevelNumberDetails = new List<string>();
}
