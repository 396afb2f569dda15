// The host: starts the game in the Main scene, turns the commands typed on standard input into frames and input,
// and prints what the screen shows. It ends at the end of its input.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Program is the text front end to the game: Main feeds each input line to command, which either
/// advances the player loop through frames or reads the screen through show; the tests call
/// command, frames and show the same way.
/// </summary>
public static class Program
{
	/// <summary>
	/// Every swipe starts here and ends 100 units away, so "swipe left" touches down at (640, 360)
	/// and lifts at (540, 360).
	/// </summary>
	static readonly Vector2 screenCentre = new Vector2 (640, 360);
	const string usage = "commands: wait SECONDS, click NAME, key NAME [SECONDS], swipe left|right|up|down, tilt X, show\n";

	public static void Main ()
	{
		Scenes.start ();
		string line;
		while ((line = Console.ReadLine ()) != null) {
			// Runs of spaces give no empty words, and a blank line gives no words at all, so it
			// prints nothing.
			string[] words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0) {
				Console.Write (command (words));
			}
		}
	}

	// carries out one command; returns what it prints
	public static string command (string[] words)
	{
		// A missing argument becomes "", which the number parsers in wait, key and tilt reject
		// with the usage text.
		string argument = words.Length > 1 ? words [1] : "";
		switch (words [0]) {
		case "wait":
			// Seconds become frames at 60 a second: "wait 0.5" runs 30 frames, and "wait 0" or a
			// negative time runs none.
			int? count = seconds (argument);
			if (count == null) {
				return usage;
			}
			frames (count.Value);
			return "";
		case "click":
			if (!Scenes.click (argument)) {
				return argument + " is not on screen\n";
			}
			// One frame lets the scripts act on the click before the next command.
			frames (1);
			return "";
		case "key":
			if (!Enum.TryParse (argument, out KeyCode key)) {
				return "no key " + argument + "\n";
			}
			// Without a third word the key is held for one frame, not one second; "key X 0.5"
			// holds it for 30 frames.
			int? held = words.Length > 2 ? seconds (words [2]) : 1;
			if (held == null) {
				return usage;
			}
			// The press comes before the frames so that the first frame sees the key-down; the
			// frame's end clears the key-down, but the key stays held until the release after the
			// last frame.
			Input.pressKey (key);
			frames (Math.Max (1, held.Value));
			Input.releaseKey (key);
			return "";
		case "swipe":
			Vector2 direction = argument switch {
				"left" => new Vector2 (-100, 0),
				"right" => new Vector2 (100, 0),
				"up" => new Vector2 (0, 100),
				"down" => new Vector2 (0, -100),
				_ => new Vector2 (0, 0),
			};
			// An unknown direction maps to the zero vector and is refused here.
			if (direction.magnitude == 0) {
				return "swipe left, right, up or down\n";
			}
			// Each touch gets its own frame because the end of every frame clears the touches, so
			// Began, Moved and Ended are seen in three separate frames.
			Input.touch (TouchPhase.Began, screenCentre);
			frames (1);
			Input.touch (TouchPhase.Moved, screenCentre + direction);
			frames (1);
			Input.touch (TouchPhase.Ended, screenCentre + direction);
			frames (1);
			return "";
		case "tilt":
			// The invariant culture makes "0.5" parse the same in any locale; the tilt runs no
			// frame and stays until the next tilt.
			if (!float.TryParse (argument, CultureInfo.InvariantCulture, out float x)) {
				return usage;
			}
			Input.acceleration = new Vector3 (x, 0, 0);
			return "";
		case "show":
			return show ();
		default:
			return usage;
		}
	}

	public static void frames (int count)
	{
		for (int i = 0; i < count; i++) {
			Player.frame ();
		}
	}

	// frames in that many seconds, or null where it is no number
	static int? seconds (string value) => double.TryParse (value, CultureInfo.InvariantCulture, out double s) ? (int)Math.Round (s * 60) : null;

	// the screen: the scene, each UI object on it with its text, and in Run the state of the run
	public static string show ()
	{
		StringBuilder screen = new StringBuilder ();
		// Camera.main is used without a null check, so show needs a running scene with its main
		// camera.
		screen.AppendLine ("scene: " + Player.sceneName + ", camera at " + Camera.main.transform.position);
		// Any scene other than Main is shown as a run.
		if (Player.sceneName == Constants.Scene_Main) {
			MainMenu menu = Camera.main.GetComponent<MainMenu> ();
			if (menu.runnerMenu.activeInHierarchy) {
				screen.AppendLine ("runner on show: " + menu.runnerIndex);
			}
		} else {
			showRun (screen);
		}
		showUI (screen, Scenes.canvas.transform, "");
		return screen.ToString ();
	}

	static void showUI (StringBuilder screen, Transform parent, string indent)
	{
		// Only active children are listed, and the recursion never descends into an inactive one,
		// so a hidden panel's whole subtree is left out.
		foreach (Transform item in parent.Cast<Transform> ().Where (t => t.gameObject.activeSelf)) {
			Text text = item.GetComponent<Text> ();
			// Each line is the indent, then the name, then ": text" when there is a Text;
			// Play.onScreen and Play.text trim the lines and match on this form.
			screen.AppendLine (indent + item.gameObject.name + (text ? ": " + text.text : ""));
			showUI (screen, item, indent + "  ");
		}
	}

	static void showRun (StringBuilder screen)
	{
		GameObject runner = GameObject.FindGameObjectWithTag (Constants.Runner_tag);
		RunnerController run = runner.GetComponent<RunnerController> ();
		PowerupController powerup = runner.GetComponent<PowerupController> ();
		// The model is the first child's name, or null when the runner has no child.
		string model = runner.transform.Cast<Transform> ().FirstOrDefault ()?.gameObject.name;
		screen.AppendLine ($"game: {run.gameStatus}, {model}: {run.runnerStatus} {run.runnerDirection} at {runner.transform.position}, "
			+ $"distance: {(int)run.runnerMapLength} m, coins: {run.coinCount}, stumbles: {run.stumbleCount}"
			+ (run.monster.activeSelf ? ", the monster behind" : "") + (run.deadType != DeadType.none ? ", dead by " + run.deadType : ""));
		// Each power-up reads "on" while it is running, "ahead at" its position while its pickup
		// is active, and "-" otherwise.
		screen.AppendLine ("power-ups: magnet " + (powerup.isMagnetOn ? "on" : powerup.magnet.activeSelf ? "ahead at " + powerup.magnet.transform.position : "-")
			+ ", invincible " + (powerup.isInvincibleOn ? "on" : powerup.invincible.activeSelf ? "ahead at " + powerup.invincible.transform.position : "-")
			+ (runner.GetComponent<ForceField3Y3> ().isOn ? ", force field on" : ""));
		if (run.runnerBlock != null) {
			TempleMap map = Camera.main.GetComponent<TempleMap> ();
			screen.AppendLine ("block: " + describe (run.runnerBlock));
			// At most the next three blocks are listed, stopping at the first missing index: from
			// block 5 it looks up 6, 7 and 8, and if 7 is missing only 6 is printed.
			for (int i = 1; i <= 3 && map.blocks.ContainsKey (run.runnerBlock.index + i); i++) {
				screen.AppendLine ("  next: " + describe (map.blocks [run.runnerBlock.index + i]));
			}
		}
	}

	static string describe (Block block) => $"#{block.index} {block.type} {block.material} {block.direction}, start {block.startLength} m, length {block.length} m";
}
