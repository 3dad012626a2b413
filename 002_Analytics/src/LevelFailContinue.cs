/// <summary>
/// Popup of a lost level. Continue buys the extension that fits the level's restriction (extra
/// time for a timed level, extra moves otherwise) and goes on with the level; without enough coins
/// the coin store opens. Quit leaves the level for the map. The no-move-left popup (LevelFailQuit)
/// offers only the quit.
/// </summary>
public class LevelFailContinue : View
{
	void OnContinueClicked()
	{
		string extension = LevelManager.Instance.Level.Restriction is TimeLimit ? "ExtraTimeBooster" : "ExtraMovesBooster";
		if (PurchasesManager.Instance.Purchase(extension))
		{
			LevelManager.Instance.ContinueGame();
			Close();
		}
		else
		{
			ViewManager.Instance.ShowView("GetCoinsMenu", null);
		}
	}

	void OnQuitClicked()
	{
		// Subscribed before Close so that the map is loaded once this popup has closed.
		OnClosed += GoBackToMap;
		Close();
	}

	void GoBackToMap(View view)
	{
		OnClosed -= GoBackToMap;
		LevelManager.Instance.ExitLevel();
	}
}
