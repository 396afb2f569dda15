// The Run scene's jobs, through the scene as the example makes it, and the rules they rest on.
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests
{
	/// <summary>
	/// A fresh instance per test means every run starts from cleared prefs.
	/// </summary>
	public RunTests ()
	{
		Play.clearPrefs ();
	}

	[Fact]
	public void aRunStartsWithTheHudAndTheMapMadeAheadAndDestroyedBehind ()
	{
		// startRun shows the HUD and already builds the map three blocks past the runner, with the
		// monster hidden.
		Play.startRun ();
		Assert.True (Play.onScreen ("inGame"));
		Assert.Contains (Play.run.runnerBlock.index + 3, Play.map.blocks.Keys);
		Assert.False (Play.run.monster.activeSelf);
		// Invincibility keeps random traps from ending this 10 s run. By then block 0 is
		// destroyed, the map still reaches three ahead, and the meter shows the distance as an int
		// plus " m".
		Play.invincible (true);
		Play.wait (10);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);
		Assert.False (Play.map.blocks.ContainsKey (0));
		Assert.Contains (Play.run.runnerBlock.index + 3, Play.map.blocks.Keys);
		Assert.Equal ((int)Play.run.runnerMapLength + " m", Play.text ("meterText"));
	}

	[Fact]
	public void upJumpsAndDownSlidesThenTheRunnerRunsOn ()
	{
		Play.startRun ();
		// putOn's last argument is how far into the block the runner stands. A 50-long plain road
		// leaves room to jump and slide with nothing in the way.
		Play.putOn (BlockType.road, BlockMaterial.temple, 50, 2.5f);
		Play.command ("key", "UpArrow");
		// 0.3 s into the jump the runner is above y 1. A second later it has landed at y 0, and a
		// swipe down starts a slide at once that ends within a second.
		Play.wait (0.3f);
		Assert.Equal (RunnerStatus.jump, Play.run.runnerStatus);
		Assert.True (Play.runner.transform.position.y > 1);
		Play.wait (1);
		Assert.Equal (RunnerStatus.run, Play.run.runnerStatus);
		Assert.Equal (0, Play.runner.transform.position.y);
		Play.command ("swipe", "down");
		Assert.Equal (RunnerStatus.slide, Play.run.runnerStatus);
		Play.wait (1);
		Assert.Equal (RunnerStatus.run, Play.run.runnerStatus);
	}

	[Fact]
	public void zAndXAndTiltMoveTheRunnerSideways ()
	{
		Play.startRun ();
		Play.putOn (BlockType.road, BlockMaterial.temple, 50, 2.5f);
		float x = Play.runner.transform.position.x;
		// Holding X for 0.2 s shifts the runner more than 1 sideways. A -0.8 tilt for 0.4 s then
		// carries it past half a unit the other way.
		Play.command ("key", "X", "0.2");
		Assert.True (Play.runner.transform.position.x > x + 1);
		Play.command ("tilt", "-0.8");
		Play.wait (0.4f);
		Play.command ("tilt", "0");
		Assert.True (Play.runner.transform.position.x < x - 0.5f);
	}

	[Fact]
	public void aTurnAskedForJustBeforeATurnBlockIsTakenThere ()
	{
		Play.startRun ();
		Block turn = Play.findAhead (b => b.type == BlockType.left && b.material == BlockMaterial.temple);
		// Standing 1.5 before the end of the block before the turn, the key comes early. It must
		// not stumble, and the runner must turn within 0.5 s and be past the turn block by 1 s.
		Play.putOn (Play.map.blocks [turn.index - 1], Play.map.blocks [turn.index - 1].length - 1.5f);
		Play.command ("key", "LeftArrow");
		Assert.Equal (0, Play.run.stumbleCount);
		Play.wait (0.5f);
		Assert.Equal (Helper.turnLeft (turn.direction), Play.run.runnerDirection);
		Play.wait (0.5f);
		Assert.Equal (turn.index + 1, Play.run.runnerBlock.index);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);
	}

	[Fact]
	public void atATTheLeftBranchBecomesTheRoad ()
	{
		Play.startRun ();
		Block t = Play.findAhead (b => b.type == BlockType.T);
		Play.putOn (t, 1);
		// Turning left on a T makes the map lay the next three blocks in the new direction.
		Play.command ("swipe", "left");
		Play.wait (0.3f);
		BlockDirection left = Helper.turnLeft (t.direction);
		Assert.Equal (left, Play.run.runnerDirection);
		Assert.All (Enumerable.Range (t.index + 1, 3), i => Assert.Equal (left, Play.map.blocks [i].direction));
		Play.wait (0.5f);
		Assert.Equal (t.index + 1, Play.run.runnerBlock.index);
	}

	// a turn asked for on a long straight road: the runner stumbles
	static void stumble (string key)
	{
		// On a 200-long road with nothing ahead there is no turn to take, so the key gives one
		// stumble and shows the monster.
		Play.startRun ();
		Play.putOn (BlockType.road, BlockMaterial.temple, 200, 2.5f);
		Play.clearAhead ();
		Play.command ("key", key);
		Play.wait (0.05f);
		Assert.Equal (1, Play.run.stumbleCount);
		Assert.True (Play.run.monster.activeSelf);
	}

	[Fact]
	public void aTurnWhereThereIsNoneStumblesAndASecondKills ()
	{
		stumble ("LeftArrow");
		// The first stumble still counts at 0.6 s, so a second wrong turn kills with
		// DeadType.stumble and the over menu is up 2 s later.
		Play.wait (0.6f);
		Play.command ("key", "RightArrow");
		Play.wait (0.1f);
		Assert.Equal (DeadType.stumble, Play.run.deadType);
		Play.wait (2);
		Assert.True (Play.onScreen ("overMenu"));
	}

	[Fact]
	public void aStumbleWearsOff ()
	{
		stumble ("RightArrow");
		// Roughly 6.15 s after the key, the count is 0 and the monster is hidden again.
		Play.wait (6.1f);
		Assert.Equal (0, Play.run.stumbleCount);
		Assert.False (Play.run.monster.activeSelf);
	}

	[Fact]
	public void aCoinNearTheRunnerIsPickedUp ()
	{
		Play.startRun ();
		Play.noCoins ();
		int coins = Play.run.coinCount;
		Play.putOn (BlockType.road, BlockMaterial.temple, 50, 2.5f);
		// ahead is half an offset, so the coin sits one full offset ahead and one unit up, in the
		// runner's path.
		Vector3 ahead = Helper.directionToOffset (Play.run.runnerDirection) / 2;
		Object.Instantiate (Play.map.coin, Play.runner.transform.position + ahead * 2 + Vector3.up, Quaternion.Euler (0, 0, 0)).AddComponent<CoinController> ();
		Play.wait (0.5f);
		Assert.Equal (coins + 1, Play.run.coinCount);
		Assert.Equal ("" + (coins + 1), Play.text ("coinText"));
	}

	// the power-up made on a long road of the test's own beside the runner (kept out of the map's count),
	// picked up by a jump, then the runner put back on the map's block
	static void pickUp (GameObject shown)
	{
		Block road = new Block (BlockMaterial.temple, BlockType.road, Play.run.runnerDirection, Play.runner.transform.position, 0) { length = 15 };
		// The counter is stepped back after the constructor, and the road takes the runner's block
		// index so the last putOn returns to that same map block.
		Block.currentIndex--;
		road.index = Play.run.runnerBlock.index;
		// Each try moves the road 2000 further along and calls generate again; the loop ends only
		// when the wanted object is active.
		while (!shown.activeSelf) {
			road.startLength += 2000;
			Play.powerup.generate (road);
		}
		Play.putOn (road, 2.5f);
		Play.command ("key", "UpArrow");
		Play.wait (0.6f);
		Assert.False (shown.activeSelf);
		Play.putOn (Play.map.blocks [road.index], 2.5f);
	}

	[Fact]
	public void aMagnetOnALongRoadIsPickedUpByAJumpPullsCoinsThatCountTwoAndLastsTheStoreLevelTime ()
	{
		PlayerPrefs.SetInt ("magnetLevel", 1);
		Play.startRun ();
		Play.clearAhead ();
		pickUp (Play.powerup.magnet);
		Assert.True (Play.powerup.isMagnetOn);
		Play.noCoins ();
		int coins = Play.run.coinCount;
		// The coin lies 6 to the side yet counts 2 within 0.5 s: the magnet reached it and doubled
		// it.
		Vector3 aside = Helper.directionToTilt (Play.run.runnerDirection) * 6;
		Object.Instantiate (Play.map.coin, Play.runner.transform.position + aside + Vector3.up, Quaternion.Euler (0, 0, 0)).AddComponent<CoinController> ();
		Play.wait (0.5f);
		Assert.Equal (coins + 2, Play.run.coinCount);
		Play.invincible (true);
		// The magnet is still on 9.8 s later and off 0.6 s after that.
		Play.wait (9.8f);
		Assert.True (Play.powerup.isMagnetOn);
		Play.wait (0.6f);
		Assert.False (Play.powerup.isMagnetOn);
	}

	[Fact]
	public void invincibleShowsTheForceFieldCannotDieAndTurnsByItself ()
	{
		Play.startRun ();
		pickUp (Play.powerup.invincible);
		Assert.True (Play.powerup.isInvincibleOn);
		Assert.True (Play.runner.GetComponent<ForceField3Y3> ().isOn);
		// A 15-long temple gap kills a plain run in the trap tests; here, standing 6 into one, the
		// run goes on.
		Play.putOn (BlockType.gap, BlockMaterial.temple, 15, 6);
		Play.wait (0.1f);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);
		Block turn = Play.findAhead (b => Helper.isTurnBlock (b.type));
		// With no key pressed, the direction after the next turn block differs from the block's
		// own, so the turn was made alone.
		Play.invincible (true);
		while (Play.run.runnerBlock.index <= turn.index) {
			Play.wait (0.1f);
		}
		Assert.NotEqual (turn.direction, Play.run.runnerDirection);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);
	}

	[Theory]
	[InlineData (BlockType.gap, BlockMaterial.temple, 15, 7.5f, "UpArrow", DeadType.gapWater)]
	[InlineData (BlockType.gap, BlockMaterial.wood, 15, 7.5f, "UpArrow", DeadType.gapWater)]
	[InlineData (BlockType.templeToWood, BlockMaterial.wood, 15, 7.5f, "UpArrow", DeadType.gapWater)]
	[InlineData (BlockType.stoneFoot, BlockMaterial.temple, 5, 2.5f, "UpArrow", DeadType.foot)]
	[InlineData (BlockType.boxOnWood, BlockMaterial.wood, 15, 7.5f, "UpArrow", DeadType.foot)]
	[InlineData (BlockType.spinCut, BlockMaterial.temple, 5, 2.5f, "UpArrow", DeadType.cut)]
	[InlineData (BlockType.head, BlockMaterial.temple, 5, 2.5f, "DownArrow", DeadType.head)]
	[InlineData (BlockType.stoneArchway, BlockMaterial.stone, 15, 7.5f, "DownArrow", DeadType.head)]
	public void aTrapKillsUnlessJumpedOrSlidUnder (BlockType type, BlockMaterial material, int length, float danger, string way, DeadType death)
	{
		// First the jump or slide starts on plain road, and 0.3 s later the runner is put at the
		// trap's danger point and must survive. Then a new run meets the same spot with no key and
		// must die the listed way.
		Play.startRun ();
		Play.clearAhead ();
		Play.putOn (BlockType.road, BlockMaterial.temple, 50, 2.5f);
		Play.command ("key", way);
		Play.wait (0.3f);
		Play.putOn (type, material, length, danger);
		Play.wait (0.05f);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);

		Play.startRun ();
		Play.putOn (type, material, length, danger);
		Play.wait (0.05f);
		Assert.Equal (death, Play.run.deadType);
	}

	[Theory]
	[InlineData (BlockType.leftEdge, "Z")]
	[InlineData (BlockType.rightEdge, "X")]
	public void anEdgeKillsUnlessTheRunnerMovesAside (BlockType type, string key)
	{
		Play.startRun ();
		Play.clearAhead ();
		// From 1 into a 25-long edge, holding the key for 0.6 s must carry the runner more than 6
		// past the block start alive. Standing at 12 unmoved dies by DeadType.edge.
		Play.putOn (type, BlockMaterial.temple, 25, 1);
		Play.command ("key", key, "0.6");
		Assert.True (Play.run.runnerMapLength > Play.run.runnerBlock.startLength + 6);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);

		Play.startRun ();
		Play.putOn (type, BlockMaterial.temple, 25, 12);
		Play.wait (0.05f);
		Assert.Equal (DeadType.edge, Play.run.deadType);
	}

	[Fact]
	public void aHalfFootStumblesUnlessTheRunnerMovesAside ()
	{
		Play.startRun ();
		Play.clearAhead ();
		// Holding X for 0.25 s gets past the half foot with no stumble. Put back at 2.5 with no
		// key, the runner stumbles once but the run goes on.
		Play.putOn (BlockType.leftWoodFoot, BlockMaterial.temple, 5, 0.5f);
		Play.command ("key", "X", "0.25");
		Assert.True (Play.run.runnerMapLength > Play.run.runnerBlock.startLength + 3);
		Assert.Equal (0, Play.run.stumbleCount);
		Play.putOn (BlockType.leftWoodFoot, BlockMaterial.temple, 5, 2.5f);
		Play.wait (0.05f);
		Assert.Equal (1, Play.run.stumbleCount);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);
	}

	[Theory]
	[InlineData (BlockType.left, "LeftArrow", "RightArrow")]
	[InlineData (BlockType.right, "RightArrow", "LeftArrow")]
	[InlineData (BlockType.T, "RightArrow", "DownArrow")]
	public void aTurnBlockKillsUnlessTurnedTheWayItGoes (BlockType type, string right, string wrong)
	{
		// One into the turn block, the right key keeps the run going. On a new run the wrong key
		// ends it with DeadType.turnWater; for a T the wrong key is a slide instead of a turn.
		Play.startRun ();
		Block turn = Play.findAhead (b => b.type == type && b.material == BlockMaterial.temple);
		Play.putOn (turn, 1);
		Play.command ("key", right);
		Play.wait (0.4f);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);

		Play.startRun ();
		turn = Play.findAhead (b => b.type == type && b.material == BlockMaterial.temple);
		Play.putOn (turn, 1);
		Play.command ("key", wrong);
		Play.wait (0.4f);
		Assert.Equal (DeadType.turnWater, Play.run.deadType);
	}

	[Fact]
	public void gameOverShowsTheRunAndSavesCoinsAndStats ()
	{
		Play.startRun ();
		Play.noCoins ();
		Play.run.coinCount = 7;
		Play.putOn (BlockType.gap, BlockMaterial.temple, 15, 7.5f);
		// The distance is read as soon as the runner is put on the gap, before it dies.
		int distance = (int)Play.run.runnerMapLength;
		Play.wait (2);
		Assert.Equal (GameStatus.over, Play.run.gameStatus);
		Assert.Equal ("7", Play.text ("overCoinText"));
		Assert.Equal (distance + " m", Play.text ("overMeterText"));
		// Seven seconds after Back, the main menu's coinText shows the 7 saved coins. Stats then
		// shows one game, with this distance as the longest run.
		Play.click ("Back");
		Play.wait (7);
		Assert.Equal ("7", Play.text ("coinText"));
		Play.click ("Stats");
		Assert.Equal ("1", Play.text ("statsTotalGames"));
		Assert.Equal (distance + " m", Play.text ("statsLongestRun"));
	}

	[Fact]
	public void pauseHoldsTheRunResumeCountsDownAndRestartBeginsAgain ()
	{
		Play.startRun ();
		Play.putOn (BlockType.road, BlockMaterial.temple, 50, 2.5f);
		Play.click ("Pause");
		float distance = Play.run.runnerMapLength;
		Play.wait (2);
		Assert.Equal (distance, Play.run.runnerMapLength);
		Assert.True (Play.onScreen ("pauseMenu"));
		Play.click ("Resume");
		// The countdown shows 3 at once, 2 at 1 s and 1 at 1.8 s, and the runner is moving again
		// by 2.5 s.
		Assert.Equal ("3", Play.text ("countdownText"));
		Play.wait (1);
		Assert.Equal ("2", Play.text ("countdownText"));
		Play.wait (0.8f);
		Assert.Equal ("1", Play.text ("countdownText"));
		Play.wait (0.7f);
		Assert.Equal (GameStatus.running, Play.run.gameStatus);
		Assert.True (Play.run.runnerMapLength > distance);
		Play.click ("Pause");
		// Restart gives a ready run with no coins. After 4 s, Pause then Back loads the main
		// scene.
		Play.click ("Restart");
		Play.wait (0.1f);
		Assert.Equal (GameStatus.ready, Play.run.gameStatus);
		Assert.Equal (0, Play.run.coinCount);
		Play.wait (4);
		Play.click ("Pause");
		Play.click ("Back");
		Play.wait (0.1f);
		Assert.Equal (Constants.Scene_Main, Player.sceneName);
	}

	[Fact]
	public void theMapChangesToWoodOrStoneBridgeAndBackToTemple ()
	{
		Play.startRun ();
		Block into = Play.findAhead (b => b.type == BlockType.templeToWood || b.type == BlockType.templeToStoneBridge);
		Play.invincible (true);
		// Invincibility carries the runner two blocks past the way in, where it runs at
		// stoneWoodY. The way out found next must match the kind of the way in.
		while (Play.run.runnerBlock.index <= into.index + 1) {
			Play.wait (0.1f);
		}
		Assert.Equal (TempleMap.stoneWoodY, Play.runner.transform.position.y);
		Play.invincible (false);
		Block back = Play.findAhead (b => b.type == BlockType.woodToTemple || b.type == BlockType.stoneBridgeToTemple);
		Assert.Equal (into.type == BlockType.templeToWood ? BlockType.woodToTemple : BlockType.stoneBridgeToTemple, back.type);
		Play.invincible (true);
		// Past the way out, the runner's block is temple and its height is back to 0.
		while (Play.run.runnerBlock.index <= back.index) {
			Play.wait (0.1f);
		}
		Assert.Equal (BlockMaterial.temple, Play.run.runnerBlock.material);
		Assert.Equal (0, Play.runner.transform.position.y);
	}
}
