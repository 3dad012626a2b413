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

		// World 2's file missing, the download fails; back on the CDN, the next try fetches it: the download popup, shown a
		// second time, closes on the finished download for the success popup.
		[Fact]
		public void ADownloadTriedAgainAfterAFailureClosesItsPopupOnSuccess()
		{
			string world2 = Path.Combine(Engine.ResourcesRoot, "CDN", "world2.bundle");
			Boot();
			Run.DoFile("main-boot.txt");
			Relaunch();
			Run.DoFile("level-win.txt", "send DownloadLevel");

			File.Move(world2, world2 + ".old");
			Assert.Contains("[CDN_Failed]", Run.Do("send DownloadLevel SimulateClick", "frames 30", "send CDN_MoreLevel(Clone)/YesButton SimulateClick", "frames 30", "screen"));
			Run.Do("send CDN_Failed(Clone)/YesButton SimulateClick", "frames 30");

			File.Move(world2 + ".old", world2);
			string fetched = Run.Do("send DownloadLevel SimulateClick", "frames 30", "send CDN_MoreLevel(Clone)/YesButton SimulateClick", "frames 30", "screen");
			Assert.Contains("[CDN_Success]", fetched);
			Assert.DoesNotContain("[CDN_Downloading]", fetched);
			Assert.True(BundleManager.IsMasterBundleDownloaded("World2"));
		}

		// A device that an older app left (the dictionary's schema was another), world 2's bundle on it and the wheel's
		// still to fetch, which the CDN lacks for now: the boot's fetch fails, and world 2 stays on the device after the
		// next launch.
		[Fact]
		public void ABundleCheckOnANewSchemaKeepsTheCompleteBundlesWhenADownloadFails()
		{
			string bundles = Path.Combine(Run.Data, "Bundles");
			Directory.CreateDirectory(Path.Combine(bundles, "Files"));
			File.Copy(Path.Combine(Engine.ResourcesRoot, "CDN", "dictionary.xml"), Path.Combine(bundles, "dictionary"));
			File.WriteAllText(Path.Combine(bundles, "masterbundles"), "World2\nWheelOfSmek");
			File.WriteAllText(Path.Combine(bundles, "schema"), "dictionary_v1.xml");
			File.WriteAllText(Path.Combine(bundles, "Files", "world2.bundle"), "kept");
			File.Delete(Path.Combine(Engine.ResourcesRoot, "CDN", "wheelofsmek.bundle"));

			Boot();
			Run.PastAgeGate();
			Relaunch();
			Run.PastAgeGate();
			Assert.True(BundleManager.IsMasterBundleDownloaded("World2"));
			Assert.False(BundleManager.IsMasterBundleDownloaded("WheelOfSmek"));
		}
	}
}
