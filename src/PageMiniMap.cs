using System.Collections.Generic;

/// <summary>
/// Mini map events the player has completed, by event number.
/// </summary>
public class PageMiniMap : HomePlayerProfilePage
{
	private List<int> _completedEvents = new List<int>();

	protected override void GrabData()
	{
		_completedEvents = Data.GrabList<int>("ce");
	}

	protected override void PutData()
	{
		Data.Put("ce", _completedEvents);
	}

	/// <summary>
	/// Records the current event (Database MiniMapData.EventNo) as completed.
	/// </summary>
	public void MiniMapCompleted()
	{
		int eventNo = Database.Instance.MiniMapData.EventNo;
		if (!_completedEvents.Contains(eventNo))
		{
			_completedEvents.Add(eventNo);
			Unsync();
		}
	}
}
