using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The ViewManager's history and the remote config's view overrides, on the map as the start builds it.
	public class RulesViewTests
	{
		[Fact]
		public void AScreenOverPopupsHidesThemAndClosingItBringsEachBackAsItWasAndAUIOverrideShowsItsView()
		{
			using (GameRun run = GameRun.LaterLaunch())
			{
				// The remote config's "ui" resource puts another view in the About popup's place.
				run.SwrveData("{\"resources\": [{\"uid\": \"ui\", \"item_class\": \"ui\", \"About\": \"RateThisAppPopup\"}]}");
				run.Do("frames 30", "send PlayAsGuestButton SimulateClick", "frames 90", "send NavigationMenu/MenuButton SimulateClick", "frames 20",
					"send NavigationMenu/OptionsButton SimulateClick", "frames 30");
				View map = ViewManager.Instance.CurrentScreen, settings = GameRun.Shown();
				run.Do("send Settings(Clone)/AboutButton SimulateClick", "frames 30");
				View top = GameRun.Shown();
				Assert.Equal("RateThisAppPopup", top.Name);
				Assert.Empty(Object.FindObjectsOfType<AboutMenu>());

				// A screen (the age gate's) over the map and its two popups, then closed.
				View screen = ViewManager.Instance.ShowView("IAPDisclaimer");
				run.Do("frames 30");
				Assert.Same(screen, ViewManager.Instance.CurrentScreen);
				Assert.Equal(new[] { false, false, false }, new[] { map.gameObject.activeSelf, settings.gameObject.activeSelf, top.gameObject.activeSelf });

				screen.Close();
				run.Do("frames 30");
				Assert.Same(top, GameRun.Shown());
				Assert.Equal(new[] { true, false, true }, new[] { map.gameObject.activeSelf, settings.gameObject.activeSelf, top.gameObject.activeSelf });
				Assert.False(screen.gameObject.activeSelf);
			}
		}
	}
}
