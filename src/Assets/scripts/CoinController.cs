/*
 * Controls one collectible coin. It spins in place until the runner comes within 1.5 units, or 20
 * while the magnet powerup is on, and then flies toward the runner. Within 1.2 units it counts
 * itself once, shrinks toward a screen point near the top-left, and is destroyed after 0.7 s.
 * saveCoin adds run earnings to the coin total stored in PlayerPrefs.
 */
using UnityEngine;

public class CoinController : MonoBehaviour
{
	public static int coinTotal = 0;
	private readonly Vector3 rotation = new Vector3 (0, 1, 0);
	private int index;
	private float scaleTime;
	private bool moveToRunner;
	private bool moveToCoin;
	private Vector2 coinPosition;//position sign when eat
	private GameObject runner;
	private RunnerController runnerController;
	private PowerupController powerupController;
	private SoundController soundController;

	// Use this for initialization
	void Start ()
	{
		// The static counter gives every coin an index, and GameData.reload resets it. The
		// starting yaw is (index % 12) * 30, so index 13 starts at 30°.
		this.index = CoinController.coinTotal++;
		this.scaleTime = 0;
		this.moveToRunner = false;
		this.moveToCoin = false;
		// Screen pixels count up from the bottom-left, so this point is 30 px from the left and 20
		// px below the top.
		this.coinPosition = new Vector2 (30, Camera.main.pixelHeight - 20);
		this.soundController = Camera.main.gameObject.GetComponent<SoundController> ();
		this.runner = GameObject.FindGameObjectWithTag (Constants.Runner_tag);
		this.runnerController = runner.GetComponent<RunnerController> ();
		this.powerupController = runner.GetComponent<PowerupController> ();
		transform.Rotate (rotation * (index % 12) * 30);
	}

	// Update is called once per frame
	void Update ()
	{
		if (!moveToRunner && !moveToCoin) {
			// 60 * 5 gives 300 degrees per second while the coin is idle.
			transform.Rotate (rotation * Time.deltaTime * 60 * 5);
		}
		float minDistance = 1.5f;//ordinary min distance to runner
		if (powerupController.isMagnetOn) {
			minDistance = 20;
		}
		if (!moveToCoin && Vector3.Distance (runner.transform.position, transform.position) <= minDistance) {
			moveToRunner = true;
		}
		// moveToCoin is set only once, so addCoin and Destroy run a single time for each coin.
		if (!moveToCoin && Vector3.Distance (runner.transform.position, transform.position) <= 1.2) {
			moveToCoin = true;
			moveToRunner = false;
			transform.localScale = Vector3.one * 0.6f;
			addCoin ();
			Destroy (this.gameObject, 0.7f);
		}
		if (moveToRunner) {
			transform.position = Vector3.MoveTowards (transform.position, runner.transform.position + Vector3.up, 30 * Time.deltaTime);
		}
		if (moveToCoin) {
			scaleTime += Time.deltaTime;
			// The scale falls from 0.6 and reaches zero after 0.6 s.
			transform.localScale = Vector3.one * (0.6f - scaleTime);
			// Placing the target 1 unit beyond the near clip plane keeps the flying coin in front
			// of the camera.
			Vector3 screenPosition = new Vector3 (this.coinPosition.x, this.coinPosition.y, Camera.main.nearClipPlane + 1);
			Vector3 position = Camera.main.ScreenToWorldPoint (screenPosition);
			transform.position = Vector3.MoveTowards (transform.position, position, 40 * Time.deltaTime);
		}
	}

	void addCoin ()
	{
		this.soundController.play (this.soundController.eatCoin, transform.position);
		// With the magnet on, each coin counts as 2.
		if (this.powerupController.isMagnetOn) {
			this.runnerController.coinCount += 2;
		} else {
			this.runnerController.coinCount++;
		}
	}

	public static void saveCoin (int earn)
	{
		// Adds earn to the stored total; PlayerPrefs.Save writes it out immediately.
		int c = PlayerPrefs.GetInt (Constants.Key_coinCount, 0);
		PlayerPrefs.SetInt (Constants.Key_coinCount, c + earn);
		PlayerPrefs.Save ();
	}

}
