/*
 * Writes old-layout profile pages to PlayerPrefs before Boot, then checks what the loaded profile
 * holds. A save with no stored schema version runs both migration steps and ends at version 2. A
 * save already at version 1 runs only the second step.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class RulesSaveTests : RulesTest
	{
		/// <summary>
		/// Levels 1 and 2 are done with scores, level 3 is entered, level 4 is not an object, and
		/// one of the two gates has a non-empty answer.
		/// </summary>
		const string kOldProgression = "{\"lv\": {\"Level 1\": {\"c\": 1, \"s\": 3, \"sc\": 1500}, \"Level 2\": {\"c\": 1, \"s\": 1, \"sc\": 300}," +
			" \"Level 3\": {\"e\": 1, \"p\": 1}, \"Level 4\": \"broken\"}, \"pa\": {\"Gate1\": {\"w\": \"friend\"}, \"Gate2\": {\"w\": \"\"}}}";
		const string kOldPowerups = "{\"p\": {\"CrossClear\": {\"c\": 4}, \"Unknown\": {\"c\": 9}}}";

		[Fact]
		public void AnOldSaveIsMigratedThroughBothSchemasWhenTheProfileLoads()
		{
			Saved("Progression", kOldProgression);
			Saved("Powerup", kOldPowerups);
			Saved("Characters", "{\"c\": {\"Tip\": {}}}");
			Saved("Boosters", "{\"b\": {\"ExtraMovesBooster\": {}}}");
			Saved("BoovMoves", "{\"b\": {\"ShushStick\": {\"r\": 0}}}");

			Boot();

			// Two completed levels give level 3 as reached, and the broken level 4 entry does not
			// stop the load.
			Assert.Equal(3, HomePlayerProfile.Progression.LevelReached);
			Assert.True(HomePlayerProfile.Progression.GetLevelAlreadyEntered(false, 3));
			Assert.Equal(new[] { 3, 1, 0 }, new[] { 1, 2, 3 }.Select(HomePlayerProfile.Progression.GetLevelStarRating));
			Assert.Equal(1500, HomePlayerProfile.Progression.GetLevelBestScore(1));
			// Only the gate with a non-empty answer counts as received.
			Assert.True(HomePlayerProfile.Progression.IsAnswerReceived(0));
			Assert.False(HomePlayerProfile.Progression.IsAnswerReceived(1));
			Assert.True(HomePlayerProfile.Powerup.IsPowerUpUnlocked("CrossClear"));
			Assert.False(HomePlayerProfile.Powerup.IsPowerUpUnlocked("Rainbowfy"));
			Assert.Equal(4, HomePlayerProfile.Powerup.GetPowerUpCount("CrossClear"));
			Assert.True(HomePlayerProfile.Characters.IsCharacterUnlocked("Tip"));
			Assert.False(HomePlayerProfile.Characters.IsCharacterUnlocked("Smek"));
			Assert.True(HomePlayerProfile.Boosters.IsBoosterUnlocked("ExtraMovesBooster"));
			Assert.True(HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked("ShushStick"));
			Assert.False(HomePlayerProfile.BoovMoves.IsBoovMoveUnlocked("GravityGizmo"));
			Assert.Equal(2, PlayerPrefs.GetInt("PlayerProfile.LocalUser.SaveInfo.SchemaVersion.Local", -1));
		}

		[Fact]
		public void TheOldAppWideColourBlindSettingMovesIntoTheProfilePlayed()
		{
			// The colour-blind flag sits on the app-wide page. Playing as a guest moves it into
			// that profile and clears the app-wide copy.
			PlayerPrefs.SetString("PlayerProfile.App.Settings", "{\"c\": true}");
			Boot();
			Run.PastAgeGate();
			Run.Do("send PlayAsGuestButton SimulateClick", "frames 90");

			Assert.True(HomePlayerProfile.Settings.ColorBlindOn);
			Assert.False(AppPersistentData.Settings.DeprecatedColorBlindOn);
		}

		[Fact]
		public void ASaveAtSchemaOneTakesOnlyTheSecondStep()
		{
			PlayerPrefs.SetInt("PlayerProfile.LocalUser.SaveInfo.SchemaVersion.Local", 1);
			Saved("Progression", kOldProgression);
			Saved("Powerup", kOldPowerups);

			Boot();

			// The progression page is not converted at schema 1, so level 1 stays reached. The
			// power-up page is still converted and keeps CrossClear's 4.
			Assert.Equal(1, HomePlayerProfile.Progression.LevelReached);
			Assert.Equal(4, HomePlayerProfile.Powerup.GetPowerUpCount("CrossClear"));
		}
	}
}
