// The Main scene's jobs, through the scene as the example makes it.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test starts from no saved prefs and drives the game through Play's helpers.
/// </summary>
public class MainTests
{
	public MainTests ()
	{
		// Deleting the prefs file and resetting the player keeps one test's coins and settings out
		// of the next test.
		Play.clearPrefs ();
	}

	[Fact]
	public void afterTheFlyInTheMenuShowsTheSavedCoins ()
	{
		// The value is set before newStart, which saves it to the file that the new start reads.
		PlayerPrefs.SetInt (Constants.Key_coinCount, 250);
		Play.newStart ();
		Play.wait (1);
		Assert.False (Play.onScreen ("mainMenu"));
		// After 1 s the menu is still hidden; after 7 s in all, the fly-in has ended with the
		// camera at height 4, to two decimal places.
		Play.wait (6);
		Assert.Equal ("250", Play.text ("coinText"));
		Assert.True (Play.onScreen ("Play"));
		Assert.Equal (4, Camera.main.transform.position.y, 2);
	}

	[Fact]
	public void soundOnTurnsSoundOffAndANewStartKeepsIt ()
	{
		Play.toMenu ();
		Assert.False (Play.onScreen ("Sound-off"));
		Play.click ("Sound-on");
		Assert.True (Play.onScreen ("Sound-off"));
		Assert.False (Play.onScreen ("Sound-on"));
		Play.newStart ();
		Play.wait (1);
		Assert.True (Play.onScreen ("Sound-off"));
		Play.click ("Sound-off");
		Assert.True (Play.onScreen ("Sound-on"));
	}

	[Fact]
	public void anUpgradeInTheStoreLightsALevelBarOrAsksForMoreCoins ()
	{
		// With 1200 coins the magnet upgrade leaves 200, its time rises from 11 to 14, and the
		// next level costs 2500; 200 coins are then too few for the shield.
		PlayerPrefs.SetInt (Constants.Key_coinCount, 1200);
		Play.toMenu ();
		Play.click ("Store");
		Assert.Equal ("11", Play.text ("storeMagnetTimeText"));
		Assert.False (Play.onScreen ("magnet-level-1"));
		Play.click ("magnet-upgrade");
		Assert.Equal ("200", Play.text ("storeTotalCoinText"));
		Assert.Equal ("14", Play.text ("storeMagnetTimeText"));
		Assert.Equal ("2500", Play.text ("storeMagnetCoinText"));
		Assert.True (Play.onScreen ("magnet-level-1"));
		Assert.False (Play.onScreen ("magnet-level-2"));
		Assert.False (Play.onScreen ("moreCoin"));
		Play.click ("shield-upgrade");
		Assert.True (Play.onScreen ("moreCoin"));
		Assert.False (Play.onScreen ("invincible-level-1"));
		Play.click ("morecoin-ok");
		Assert.False (Play.onScreen ("moreCoin"));
		Play.click ("exit-store");
		Assert.Equal ("200", Play.text ("coinText"));
	}

	[Fact]
	public void statsShowWhatTheRunsSaved ()
	{
		// One saved run gives a total of one game.
		MainMenu.saveStats (321, 17);
		Play.toMenu ();
		Play.click ("Stats");
		Assert.Equal ("321 m", Play.text ("statsLongestRun"));
		Assert.Equal ("17", Play.text ("statsMostCoins"));
		Assert.Equal ("1", Play.text ("statsTotalGames"));
		Play.click ("exit-stats");
		Assert.False (Play.onScreen ("statsMenu"));
		Assert.True (Play.onScreen ("mainMenu"));
	}

	[Fact]
	public void aRunnerNotOwnedIsBoughtWithCoinsOrAsksForMore ()
	{
		PlayerPrefs.SetInt (Constants.Key_coinCount, 900);
		Play.toMenu ();
		Play.click ("runner-select");
		Assert.False (Play.onScreen ("runner-left"));
		// The swipe moves to runner 1, and three clicks to the right reach runner 4, priced at
		// 1000, more than the 900 held.
		Play.command ("swipe", "left");
		Assert.Equal (1, Play.menu.runnerIndex);
		for (int i = 0; i < 3; i++) {
			Play.click ("runner-right");
		}
		Assert.Equal ("1000", Play.text ("runnerPrice"));
		Assert.False (Play.onScreen ("runner-ok"));
		Play.click ("runner-buy");
		Assert.True (Play.onScreen ("moreCoin"));
		Play.click ("morecoin-ok");
		// With 1500 coins the purchase leaves 500.
		PlayerPrefs.SetInt (Constants.Key_coinCount, 1500);
		Play.click ("runner-buy");
		// 0.1 s is six frames.
		Play.wait (0.1f);
		Assert.Equal (500, PlayerPrefs.GetInt (Constants.Key_coinCount, 0));
		Assert.False (Play.onScreen ("runnerPrice"));
		Play.click ("runner-ok");
		Assert.Equal (4, MainMenu.globalRunnerIndex);
		// The chosen runner survives a new start.
		Play.newStart ();
		Play.wait (0.1f);
		Assert.Equal (4, Play.menu.runnerIndex);
	}

	[Fact]
	public void theLastRunnerHidesTheRightButton ()
	{
		// One step right from saved index 14 reaches the runner that shows no right button.
		PlayerPrefs.SetInt (Constants.Key_runnerIndex, 14);
		Play.toMenu ();
		Play.click ("runner-select");
		Play.click ("runner-right");
		Assert.False (Play.onScreen ("runner-right"));
		Assert.True (Play.onScreen ("runner-left"));
	}

	[Fact]
	public void theFreeCoinBoxShowsWhileAVideoIsLoadedAndItsRewardAddsCoins ()
	{
		Play.toMenu ();
		Assert.False (Play.onScreen ("free-coin"));
		// The stub never loads an ad, so the test raises the loaded and rewarded events itself;
		// one "coins" reward adds 100.
		AndroidAdMobController.Instance.raiseRewardedVideoLoaded ();
		Play.wait (0.1f);
		Play.click ("free-coin");
		AndroidAdMobController.Instance.raiseRewarded ("coins", 1);
		Play.wait (0.1f);
		Assert.Equal ("100", Play.text ("coinText"));
		Assert.Equal (100, PlayerPrefs.GetInt (Constants.Key_coinCount, 0));
	}

	[Fact]
	public void playLoadsTheRunWithTheChosenRunner ()
	{
		PlayerPrefs.SetInt (Constants.Key_runnerIndex, 2);
		Play.toMenu ();
		Play.click ("Play");
		Play.wait (0.1f);
		Assert.Equal (Constants.Scene_Run, Player.sceneName);
		// The runner's only child is the model for saved index 2.
		Assert.Equal ("runner 2", ((Transform)Play.runner.transform.Cast<Transform> ().Single ()).gameObject.name);
	}
}
