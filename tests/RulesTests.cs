// The rules that need no scene: turns, blocks, the store's upgrades, stats and saved coins.
using UnityEngine;
using Xunit;

public class RulesTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so clearing prefs here starts every test with no
	/// coins, level-zero upgrades and no stats.
	/// </summary>
	public RulesTests ()
	{
		Play.clearPrefs ();
	}

	[Fact]
	public void turnsGoRoundTheCompass ()
	{
		// Each check steps through this clockwise list. Right is one step on, left is three steps
		// (one back) and opposite is two. For west at i = 3, right is (3+1)%4 = 0, north, and left
		// is (3+3)%4 = 2, south.
		BlockDirection[] compass = { BlockDirection.north, BlockDirection.east, BlockDirection.south, BlockDirection.west };
		for (int i = 0; i < 4; i++) {
			Assert.Equal (compass [(i + 1) % 4], Helper.turnRight (compass [i]));
			Assert.Equal (compass [(i + 3) % 4], Helper.turnLeft (compass [i]));
			Assert.Equal (compass [(i + 2) % 4], Helper.oppositeDirection (compass [i]));
		}
	}

	[Fact]
	public void turnCorrectTakesOnlyTheWaysTheBlockOffers ()
	{
		// With the block facing north: a left block takes west but not east, a right block takes
		// east but not north, a T takes west and east but not north, and a road refuses north.
		Assert.True (Helper.turnCorrect (BlockDirection.west, BlockType.left, BlockDirection.north));
		Assert.False (Helper.turnCorrect (BlockDirection.east, BlockType.left, BlockDirection.north));
		Assert.True (Helper.turnCorrect (BlockDirection.east, BlockType.right, BlockDirection.north));
		Assert.False (Helper.turnCorrect (BlockDirection.north, BlockType.right, BlockDirection.north));
		Assert.True (Helper.turnCorrect (BlockDirection.west, BlockType.T, BlockDirection.north));
		Assert.True (Helper.turnCorrect (BlockDirection.east, BlockType.T, BlockDirection.north));
		Assert.False (Helper.turnCorrect (BlockDirection.north, BlockType.T, BlockDirection.north));
		Assert.False (Helper.turnCorrect (BlockDirection.north, BlockType.road, BlockDirection.north));
	}

	[Fact]
	public void autoTurnFollowsTheBlockAndNamesTheSideOfAT ()
	{
		// Facing east, a left block gives north and a right block gives south. A T can go either
		// way, so each of the 20 calls must match the side stored in autoTurnDirection.
		Assert.Equal (BlockDirection.north, Helper.autoTurn (new Block (BlockMaterial.temple, BlockType.left, BlockDirection.east, Vector3.zero, 0)));
		Assert.Equal (BlockDirection.south, Helper.autoTurn (new Block (BlockMaterial.temple, BlockType.right, BlockDirection.east, Vector3.zero, 0)));
		for (int i = 0; i < 20; i++) {
			BlockDirection turned = Helper.autoTurn (new Block (BlockMaterial.temple, BlockType.T, BlockDirection.east, Vector3.zero, 0));
			Assert.Equal (Helper.autoTurnDirection == Constants.LEFT ? BlockDirection.north : BlockDirection.south, turned);
		}
	}

	[Fact]
	public void aBlockHoldsTheRunnerToItsEndAndAsksForATurnPastItsMiddle ()
	{
		// With startLength 100 and length 5, the block runs to 105 inclusive. needTurn switches on
		// between 102.7 and 102.8, just past the middle at 102.5. A road never asks for a turn,
		// even at 104.
		Block turn = new Block (BlockMaterial.temple, BlockType.left, BlockDirection.north, Vector3.zero, 100) { length = 5 };
		Assert.True (turn.isOnBlock (105));
		Assert.False (turn.isOnBlock (105.1f));
		Assert.False (turn.needTurn (102.7f));
		Assert.True (turn.needTurn (102.8f));
		Block road = new Block (BlockMaterial.temple, BlockType.road, BlockDirection.north, Vector3.zero, 100) { length = 5 };
		Assert.False (road.needTurn (104));
	}

	[Fact]
	public void stoneAndWoodBlocksLieLowerButTheirWayInFromTheTempleDoesNot ()
	{
		Vector3 origin = new Vector3 (0, 0, 5);
		// Wood and stone-bridge pieces and the woodToTemple exit drop to stoneWoodY, while the
		// templeToWood entry and temple road stay at 0.
		Assert.Equal (TempleMap.stoneWoodY, new Block (BlockMaterial.wood, BlockType.road, BlockDirection.north, origin, 0).origin.y);
		Assert.Equal (TempleMap.stoneWoodY, new Block (BlockMaterial.stoneBridge, BlockType.gap, BlockDirection.north, origin, 0).origin.y);
		Assert.Equal (0, new Block (BlockMaterial.wood, BlockType.templeToWood, BlockDirection.north, origin, 0).origin.y);
		Assert.Equal (TempleMap.stoneWoodY, new Block (BlockMaterial.temple, BlockType.woodToTemple, BlockDirection.north, origin, 0).origin.y);
		Assert.Equal (0, new Block (BlockMaterial.temple, BlockType.road, BlockDirection.north, origin, 0).origin.y);
	}

	[Fact]
	public void anUpgradeWithEnoughCoinsRaisesTheLevelAndTakesTheCoins ()
	{
		// 3000 coins buy both upgrades and leave 500. The 2500 spent matches the 1000 plus 1500
		// that the store array shows at level zero below.
		PlayerPrefs.SetInt (Constants.Key_coinCount, 3000);
		Assert.True (PowerupController.upgradeMagnet ());
		Assert.True (PowerupController.upgradeShield ());
		Assert.Equal (500, PlayerPrefs.GetInt (Constants.Key_coinCount, 0));
		Assert.Equal (new[] { 14, 2500, 10, 3500, 1, 1 }, PowerupController.getTextForStore ());
	}

	[Fact]
	public void anUpgradeWithTooFewCoinsChangesNothing ()
	{
		// 999 is one short of the 1000 for the first upgrade, so both calls fail and nothing
		// moves.
		PlayerPrefs.SetInt (Constants.Key_coinCount, 999);
		Assert.False (PowerupController.upgradeMagnet ());
		Assert.False (PowerupController.upgradeShield ());
		Assert.Equal (999, PlayerPrefs.GetInt (Constants.Key_coinCount, 0));
		Assert.Equal (new[] { 11, 1000, 8, 1500, 0, 0 }, PowerupController.getTextForStore ());
	}

	[Fact]
	public void atTheTopLevelAnUpgradeTakesNothing ()
	{
		// At level 4 both upgrades report success but spend nothing, and the store array shows 0
		// where the costs stood.
		PlayerPrefs.SetInt ("magnetLevel", 4);
		PlayerPrefs.SetInt ("invincibleLevel", 4);
		PlayerPrefs.SetInt (Constants.Key_coinCount, 50000);
		Assert.True (PowerupController.upgradeMagnet ());
		Assert.True (PowerupController.upgradeShield ());
		Assert.Equal (50000, PlayerPrefs.GetInt (Constants.Key_coinCount, 0));
		Assert.Equal (new[] { 23, 0, 16, 0, 4, 4 }, PowerupController.getTextForStore ());
	}

	[Fact]
	public void statsKeepTheLongestAndMostAndAddUpTheTotals ()
	{
		// Longest run keeps 300 over 100 and most coins keeps 40 over 20. Distance, games and
		// coins add up to 400, 2 and 60.
		MainMenu.saveStats (300, 20);
		MainMenu.saveStats (100, 40);
		Assert.Equal (300, PlayerPrefs.GetInt (Constants.Key_statsLongestRun, 0));
		Assert.Equal (40, PlayerPrefs.GetInt (Constants.Key_statsMostCoins, 0));
		Assert.Equal (400, PlayerPrefs.GetInt (Constants.Key_statsTotalDistance, 0));
		Assert.Equal (2, PlayerPrefs.GetInt (Constants.Key_statsTotalGames, 0));
		Assert.Equal (60, PlayerPrefs.GetInt (Constants.Key_statsTotalCoins, 0));
	}

	[Fact]
	public void savedCoinsAreReadBackByAFreshLoad ()
	{
		// The two saves add up to 42 in prefs, and Player.reset leaves that stored count alone.
		CoinController.saveCoin (30);
		CoinController.saveCoin (12);
		Player.reset ();
		Assert.Equal (42, PlayerPrefs.GetInt (Constants.Key_coinCount, 0));
	}
}
