// Helpers: the game started and played as the example does it (Scenes, Program's commands), one test at a time.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

public static class Play
{
	// a new start of the game on saved prefs that the test sets first
	public static void newStart ()
	{
		PlayerPrefs.Save ();
		Scenes.start ();
	}

	// no saved prefs: the stand-in's file gone and its memory with it
	public static void clearPrefs ()
	{
		File.Delete ("PlayerPrefs.txt");
		Player.reset ();
	}

	public static void wait (float seconds)
	{
		// This truncates, unlike the example's seconds(): 0.1 s is 6 frames, and 0.01 s is none.
		Program.frames ((int)(seconds * 60));
	}

	public static void click (string name)
	{
		Assert.True (Scenes.click (name), name + " is not on screen");
		Program.frames (1);
	}

	public static void command (params string[] words)
	{
		Program.command (words);
	}

	/// <summary>
	/// A trimmed line must be the name alone or the name then ":", so "Play" does not match a
	/// longer name that starts with it.
	/// </summary>
	public static bool onScreen (string name) => Program.show ().Split ('\n').Any (line => line.Trim () == name || line.Trim ().StartsWith (name + ":"));

	/// <summary>
	/// Throws when no line has the name.
	/// </summary>
	public static string text (string name) => Program.show ().Split ('\n').Select (line => line.Trim ()).First (line => line.StartsWith (name + ":")).Substring (name.Length + 1).Trim ();

	public static MainMenu menu => Camera.main.GetComponent<MainMenu> ();

	// the main menu after the camera's fly-in
	public static void toMenu ()
	{
		newStart ();
		wait (7);
	}

	public static GameObject runner => GameObject.FindGameObjectWithTag (Constants.Runner_tag);

	public static RunnerController run => runner.GetComponent<RunnerController> ();

	public static PowerupController powerup => runner.GetComponent<PowerupController> ();

	public static TempleMap map => Camera.main.GetComponent<TempleMap> ();

	// Play from the menu, then frames until the runner is on the map
	public static void startRun ()
	{
		toMenu ();
		click ("Play");
		// Loops forever if the run never starts.
		while (run.gameStatus != GameStatus.running) {
			Program.frames (1);
		}
	}

	// the traps ahead made plain road, so that only what a test puts there can kill
	public static void clearAhead ()
	{
		// Turn blocks are kept, so the path still follows the map.
		foreach (Block block in map.blocks.Values.Where (b => b.index > run.runnerBlock.index && !Helper.isTurnBlock (b.type))) {
			block.type = BlockType.road;
		}
	}

	// the map's coins gone, so that only a test's own coins count
	public static void noCoins ()
	{
		foreach (GameObject coin in map.blocks.Values.SelectMany (b => b.coins)) {
			UnityEngine.Object.Destroy (coin);
		}
		Program.frames (1);
	}

	// the runner kept alive by the invincible power-up, as long as the test needs
	public static void invincible (bool on)
	{
		powerup.isInvincibleOn = on;
		// A start 1000 s ahead keeps Time.time - start negative, so neither the blink nor the end
		// fires. Off sets 0, so the normal end check runs, which still waits for road with 7.5 m
		// left.
		powerup.invincibleStartTime = Time.time + (on ? 1000 : 0);
	}

	// frames, with the runner invincible, until the map has a block ahead that the test needs
	public static Block findAhead (Func<Block, bool> wanted)
	{
		invincible (true);
		Block found = null;
		while (found == null) {
			Program.frames (1);
			// More than one block past the runner's, so the runner is not already into it.
			found = map.blocks.Values.FirstOrDefault (b => b.index > run.runnerBlock.index + 1 && wanted (b));
		}
		invincible (false);
		return found;
	}

	// the runner put on the block, that far into it, running straight along it
	public static Block putOn (Block block, float into)
	{
		run.runnerBlock = block;
		run.runnerDirection = block.direction;
		run.runnerMapLength = block.startLength + into;
		// An into of 2.5 puts the runner at the block's origin.
		runner.transform.position = block.origin + Helper.directionToOffset (block.direction) * ((into - 2.5f) / 5);
		runner.transform.rotation = Helper.directionToRotate (block.direction);
		return block;
	}

	// the runner's own block made of the given type, the runner that far into it
	public static Block putOn (BlockType type, BlockMaterial material, int length, float into)
	{
		// The runner's current block is changed in place, and so are the map's other references to
		// it.
		Block block = run.runnerBlock;
		block.type = type;
		block.material = material;
		block.length = length;
		return putOn (block, into);
	}
}
