using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// World 2's bundle fetched from the map (level-win.txt's end) when the CDN fails: the test's copy of the shipped CDN
	// (Resources/CDN) loses a file after the boot's check.
	public class RulesDownloadTests : RulesTest
	{
		// Its dictionary gone, the CDN answers nothing: the offer's Yes leads straight to the failure popup, and the map's
		// cloud still offers the download. The dictionary back but world 2's file gone, the download starts and fails.
		// Each time world 2 stays missing.
		[Fact]
		public void AFailedDownloadShowsTheFailurePopupAndTheWorldStaysToFetch()
		{
			string cdn = Path.Combine(Engine.ResourcesRoot, "CDN");
			Boot();
			Run.DoFile("main-boot.txt");
			Relaunch();
			Run.DoFile("level-win.txt", "send DownloadLevel");

			File.Move(Path.Combine(cdn, "dictionary.xml"), Path.Combine(cdn, "dictionary.old"));
			string unreachable = Run.Do("send DownloadLevel SimulateClick", "frames 30", "send CDN_MoreLevel(Clone)/YesButton SimulateClick", "frames 1", "screen");
			Assert.DoesNotContain("[CDN_Downloading]", unreachable);
			Assert.Contains("[CDN_Failed]", unreachable);
			Assert.False(BundleManager.IsMasterBundleDownloaded("World2"));
			Assert.Contains("Offset/NormalMap/Clouds/DownloadLevel", Run.Do("frames 30", "send CDN_Failed(Clone)/YesButton SimulateClick", "frames 30", "screen"));

			File.Move(Path.Combine(cdn, "dictionary.old"), Path.Combine(cdn, "dictionary.xml"));
			File.Delete(Path.Combine(cdn, "world2.bundle"));
			Assert.Contains("[CDN_Downloading]", Run.Do("send DownloadLevel SimulateClick", "frames 30", "send CDN_MoreLevel(Clone)/YesButton SimulateClick", "frames 1", "screen"));
			string failed = Run.Do("frames 30", "screen");
			Assert.Contains("[CDN_Failed]", failed);
			Assert.DoesNotContain("[CDN_Downloading]", failed);
			Assert.False(BundleManager.IsMasterBundleDownloaded("World2"));
		}
	}
}
