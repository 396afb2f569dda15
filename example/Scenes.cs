// Makes the Main and Run scenes in code, as Unity would load them: the objects, tags, components and field wiring that
// the scripts look up, components added in the scene's order. Art, sound and prefabs are blank placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Runners made in each scene; runner i sits at x = i * 3 and its camera target at (i * 3, 1,
	/// -3), so runner 5 is at x = 15 with its target at (15, 1, -3).
	/// </summary>
	public static readonly int runnerCount = 16;

	// each button on screen: a UI object named by the string its click passes
	static readonly List<(GameObject button, Action<string> click)> buttons = new List<(GameObject, Action<string>)> ();

	/// <summary>
	/// Replaced by each scene maker before any panel is made, because panel hangs every panel under
	/// the current canvas.
	/// </summary>
	public static GameObject canvas { get; private set; }

	// a new start of the game: the Main scene
	public static void start ()
	{
		// Drops any loaded scene, any pending scene request and the cached prefs, so calling start
		// again begins from nothing.
		Player.reset ();
		// Both makers must be registered before loadScene, which looks the scene up by name in a
		// dictionary and would throw on a missing one.
		Player.registerScene (Constants.Scene_Main, makeMain);
		Player.registerScene (Constants.Scene_Run, makeRun);
		Player.loadScene (Constants.Scene_Main);
	}

	// presses the button NAME if it is on screen
	public static bool click (string name)
	{
		// The first match in list order wins: the Run scene has a "Restart" and a "Back" button in
		// both the pause menu and the over menu, and the activeInHierarchy test picks the one
		// shown; if both are shown, the pause menu's is pressed, as it was added first.
		foreach (var (button, onClick) in buttons) {
			// The truth test on a UnityEngine.Object is false once the object is destroyed, so
			// such a button is skipped.
			if (button && button.name == name && button.activeInHierarchy) {
				// The handler gets the pressed name, which lets one handler such as
				// MainMenu.onButtonClick serve many buttons.
				onClick (name);
				return true;
			}
		}
		// Also false when the button exists but it or a parent is inactive.
		return false;
	}

	static void makeMain ()
	{
		buttons.Clear ();
		canvas = new GameObject ("Canvas");

		// The MainCamera tag is what Camera.main looks for.
		GameObject mainCamera = new GameObject ("Main Camera") { tag = "MainCamera" };
		mainCamera.transform.position = new Vector3 (0, 6, -20);
		mainCamera.AddComponent<Camera> ();
		SoundController sound = addSound (mainCamera);
		// Both sound buttons share one handler, which tells them apart by the name passed to it.
		sound.soundOn = button ("Sound-on", canvas, sound.onButtonClick);
		sound.soundOff = button ("Sound-off", canvas, sound.onButtonClick);
		MainMenu menu = mainCamera.AddComponent<MainMenu> ();
		Action<string> click = menu.onButtonClick;

		menu.mainMenu = panel ("mainMenu");
		menu.coinText = text ("coinText", menu.mainMenu);
		foreach (string name in new[] { "Play", "Store", "Stats", "runner-select" }) {
			button (name, menu.mainMenu, click);
		}
		menu.rewardCoinBox = button ("free-coin", menu.mainMenu, click);

		menu.store = panel ("store");
		menu.storeTotalCoinText = text ("storeTotalCoinText", menu.store);
		menu.storeMagnetTimeText = text ("storeMagnetTimeText", menu.store);
		menu.storeMagnetCoinText = text ("storeMagnetCoinText", menu.store);
		menu.storeInvincibleTimeText = text ("storeInvincibleTimeText", menu.store);
		menu.storeInvincibleCoinText = text ("storeInvincibleCoinText", menu.store);
		// Four level images per upgrade, named from 1: i = 0 makes "magnet-level-1" and
		// "invincible-level-1".
		menu.magnetLevels = new Image[4];
		menu.invincibleLevels = new Image[4];
		for (int i = 0; i < 4; i++) {
			menu.magnetLevels [i] = child ("magnet-level-" + (i + 1), menu.store).AddComponent<Image> ();
			menu.invincibleLevels [i] = child ("invincible-level-" + (i + 1), menu.store).AddComponent<Image> ();
		}
		foreach (string name in new[] { "magnet-upgrade", "shield-upgrade", "exit-store" }) {
			button (name, menu.store, click);
		}

		menu.moreCoin = panel ("moreCoin");
		button ("morecoin-ok", menu.moreCoin, click);

		menu.statsMenu = panel ("statsMenu");
		// Only the stats panel starts hidden, so "exit-stats" cannot be clicked until something
		// shows it.
		menu.statsMenu.SetActive (false);
		menu.statsCoin = text ("statsCoin", menu.statsMenu);
		menu.statsLongestRun = text ("statsLongestRun", menu.statsMenu);
		menu.statsMostCoins = text ("statsMostCoins", menu.statsMenu);
		menu.statsTotalDistance = text ("statsTotalDistance", menu.statsMenu);
		menu.statsTotalGames = text ("statsTotalGames", menu.statsMenu);
		menu.statsTotalCoins = text ("statsTotalCoins", menu.statsMenu);
		button ("exit-stats", menu.statsMenu, click);

		menu.runnerMenu = panel ("runnerMenu");
		menu.runnerLeft = button ("runner-left", menu.runnerMenu, click);
		menu.runnerRight = button ("runner-right", menu.runnerMenu, click);
		button ("runner-back", menu.runnerMenu, click);
		menu.runnerMenuSub = panel ("runnerMenuSub");
		menu.runnerPrice = text ("runnerPrice", menu.runnerMenuSub);
		menu.runnerOk = button ("runner-ok", menu.runnerMenuSub, click);
		menu.runnerBuy = button ("runner-buy", menu.runnerMenuSub, click);

		// This camera has no MainCamera tag, so Camera.main keeps returning the main camera.
		menu.runnerCamera = new GameObject ("Runner Camera").AddComponent<Camera> ();
		menu.targetCamPositions = new Vector3[runnerCount];
		menu.runners = new GameObject[runnerCount];
		for (int i = 0; i < runnerCount; i++) {
			menu.runners [i] = withAnimator (new GameObject ("runner " + i), "Idle");
			menu.runners [i].transform.position = new Vector3 (i * 3, 0, 0);
			menu.targetCamPositions [i] = new Vector3 (i * 3, 1, -3);
		}
		// The monster is kept in no field here; only its "monster" tag lets a script find it.
		withAnimator (new GameObject ("Monster") { tag = "monster" }, "Locomotion");

		Admob admob = new GameObject ("Admob").AddComponent<Admob> ();
		// The lambda ignores the passed name; the rewarded button is also the parent of its text.
		admob.rewardedWindow = button ("rewarded", canvas, name => admob.onClickRewarded ());
		admob.rewardedText = text ("rewardedText", admob.rewardedWindow);
	}

	static void makeRun ()
	{
		buttons.Clear ();
		canvas = new GameObject ("Canvas");

		GameObject mainCamera = new GameObject ("Main Camera") { tag = "MainCamera" };
		mainCamera.transform.position = new Vector3 (0, 3, -34);
		mainCamera.AddComponent<Camera> ();
		addSound (mainCamera);
		TempleMap map = mainCamera.AddComponent<TempleMap> ();
		// Every GameObject field of the map still null gets a new object, which Player.asset marks
		// as an asset and takes out of the scene's object list, so it runs no Start or Update and
		// is not destroyed when the scene unloads.
		fill (map, name => Player.asset (new GameObject (name)));
		mainCamera.AddComponent<CameraController> ();
		new GameObject ("Light").AddComponent<LightController> ();

		GameObject runner = new GameObject ("runner") { tag = Constants.Runner_tag };
		runner.transform.position = new Vector3 (0, 0, -26);
		RunnerController runnerController = runner.AddComponent<RunnerController> ();
		runnerController.runners = new GameObject[runnerCount];
		for (int i = 0; i < runnerCount; i++) {
			// Unlike the Main scene's live runners, these are assets for cloning, not objects in
			// the scene.
			runnerController.runners [i] = Player.asset (withAnimator (new GameObject ("runner " + i), "Idle"));
		}
		PowerupController powerup = runner.AddComponent<PowerupController> ();
		powerup.magnet = new GameObject ("magnet");
		powerup.invincible = new GameObject ("invincible");
		runner.AddComponent<InputController> ();
		runner.AddComponent<ForceField3Y3> ().effect = new Material ();

		// Two units behind the runner (z = -28 against -26), and reached through this field rather
		// than by tag.
		runnerController.monster = withAnimator (new GameObject ("Monster"), "Locomotion");
		runnerController.monster.transform.position = new Vector3 (0, 0, -28);
		// These three are found only by their tags.
		new GameObject ("target") { tag = "target" };
		new GameObject ("particle") { tag = "particle" }.AddComponent<ParticleSystem> ();
		new GameObject ("start road") { tag = "start" };

		InGameUI ui = new GameObject ("inGameUI") { tag = "inGameUI" }.AddComponent<InGameUI> ();
		Action<string> click = ui.onButtonClick;
		ui.inGame = panel ("inGame");
		ui.coinText = text ("coinText", ui.inGame);
		ui.meterText = text ("meterText", ui.inGame);
		button ("Pause", ui.inGame, click);
		ui.pauseMenu = panel ("pauseMenu");
		foreach (string name in new[] { "Resume", "Restart", "Back" }) {
			button (name, ui.pauseMenu, click);
		}
		ui.overMenu = panel ("overMenu");
		ui.overCoinText = text ("overCoinText", ui.overMenu);
		ui.overMeterText = text ("overMeterText", ui.overMenu);
		// Same names as the pause menu's buttons; click tells them apart by which panel is shown.
		button ("Restart", ui.overMenu, click);
		button ("Back", ui.overMenu, click);
		ui.resumeCountdown = panel ("resumeCountdown");
		ui.countdownText = text ("countdownText", ui.resumeCountdown);
	}

	static SoundController addSound (GameObject obj)
	{
		SoundController sound = obj.AddComponent<SoundController> ();
		// Each AudioClip field the sound component leaves null gets a clip named after the field.
		fill (sound, name => new AudioClip (name));
		return sound;
	}

	// every public field of type T that the scene leaves empty gets a blank placeholder named after it
	static void fill<T> (object script, Func<string, T> placeholder)
	{
		// GetFields with no flags returns public fields only, so private fields are never filled.
		foreach (FieldInfo field in script.GetType ().GetFields ()) {
			// Only fields of exactly type T are matched, and a field already set keeps its value.
			if (field.FieldType == typeof(T) && field.GetValue (script) == null) {
				field.SetValue (script, placeholder (field.Name));
			}
		}
	}

	static GameObject withAnimator (GameObject obj, string entryState)
	{
		// The state is set directly; the Animator here reports it through
		// GetCurrentAnimatorStateInfo.
		obj.AddComponent<Animator> ().state = entryState;
		return obj;
	}

	static GameObject child (string name, GameObject parent)
	{
		GameObject obj = new GameObject (name);
		obj.transform.parent = parent.transform;
		return obj;
	}

	static GameObject panel (string name) => child (name, canvas);

	static Text text (string name, GameObject parent) => child (name, parent).AddComponent<Text> ();

	static GameObject button (string name, GameObject parent, Action<string> onClick)
	{
		GameObject obj = child (name, parent);
		// Registered for click under this object's name, which is the string passed to the
		// handler.
		buttons.Add ((obj, onClick));
		return obj;
	}
}
