/*
 * Drives one player character in an endless runner as a per-frame state machine keyed on
 * gameStatus: a scripted intro in the ready state, the running loop, a timed death sequence in
 * toOver, and states that do nothing. While running, each frame first checks for death (or steers
 * itself under invincibility), then applies the queued gesture, sideways drift and stumble timing,
 * and then moves the runner forward. The shared state is runnerMapLength, a scalar distance along
 * the track, and runnerBlock, the TempleMap block it falls on. Every turn, obstacle and death test
 * measures against those two. touchingDirection is a public one-shot input slot that is read and
 * cleared once per running frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RunnerController : MonoBehaviour {
	/// <summary>
	/// Base speed. updateRunning raises it by 1 per 1000 units of runnerMapLength up to
	/// runnerSpeedMax, and jump and slide durations are scaled by runnerSpeedInit / runnerSpeed so
	/// they shorten as speed rises.
	/// </summary>
	private readonly float runnerSpeedInit = 12f;
	public readonly float runnerSpeedMax = 20f;
	/// <summary>
	/// Seconds after the latest stumble before updateStumble forgives one stumble and hides the
	/// monster.
	/// </summary>
	private readonly float stumbleTimeLast = 6f;
    /// <summary>
    /// jumpTime starts at this negative value and counts up. The height curve peaks where it
    /// reaches zero, and a landing is accepted only once it is positive, which is past the peak.
    /// </summary>
    private readonly float jumpTimeInit = -0.51f;
	/// <summary>
	/// Slide length in seconds at base speed. At speed 20 it becomes 0.8 * 12 / 20 = 0.48 s.
	/// </summary>
	private readonly float slideMax = 0.8f;
	/// <summary>
	/// While this is false, updateAutoRun steers only during the invincibility powerup, and that is
	/// also the only time checkDead is skipped.
	/// </summary>
	private readonly bool autoRun = false;

	/// <summary>
	/// Snapshot of the runner's transform from the frame checkDead reports a death, taken before
	/// the death animation moves and rotates it.
	/// </summary>
	public Vector3 runnerRecoverPosition;
	public Quaternion runnerRecoverRotation;

	/// <summary>
	/// Prefabs indexed by MainMenu.globalRunnerIndex. The chosen one is instantiated as a child of
	/// runner, which is this GameObject, so moving runner moves the visible model.
	/// </summary>
	public GameObject[] runners;
	public GameObject runner;
	private Animator runnerAnimator;
	public GameObject monster;
	private Animator monsterAnimator;
	/// <summary>
	/// Object tagged "target" that is kept 1.2 direction-offsets ahead of the runner and handed to
	/// the camera as its follow point.
	/// </summary>
	private GameObject target;

	/// <summary>
	/// Seconds since the intro began, used only to time the intro's camera phases. It is reset to
	/// zero when running starts.
	/// </summary>
	private float runnerTime;
	private float runnerSpeed;

	public BlockDirection runnerDirection;
	/// <summary>
	/// Distance travelled, in the same units as Block.startLength and Block.length. It is resynced
	/// to the track whenever runnerBlock advances.
	/// </summary>
	public float runnerMapLength;
	public Block runnerBlock;
	/// <summary>
	/// Index of the last block on which auto-run queued a turn, so each block yields at most one
	/// automatic turn.
	/// </summary>
	public static int lastTurnBlockIndex;

	public RunnerStatus runnerStatus;
	public GameStatus gameStatus;
	public DeadType deadType;

	/// <summary>
	/// Stumbles not yet forgiven. checkDead ends the run once this reaches 2.
	/// </summary>
	public int stumbleCount;
	private float stumbleStartTime;
	private bool stumbling;

	/// <summary>
	/// Sideways steering amount. When it is at or below 0.09 in magnitude, updateTilt re-centres
	/// the runner instead of using it.
	/// </summary>
	public float tilt;

	/// <summary>
	/// Jump state: the clock that drives the arc, the ground height the arc is added to, and the
	/// map lengths where the jump began and landed.
	/// </summary>
	private float jumpTime;
	private float jumpStartY;
	private float jumpStartLength;
	private float jumpEndLength;

	/// <summary>
	/// Seconds spent in the current slide, with each frame's share capped at 0.1.
	/// </summary>
	private float slide;

	/// <summary>
	/// Turn requests persist across frames until updateInput either performs them on a turn block
	/// or rejects them with a stumble. At most one is set at a time.
	/// </summary>
	private bool toTurnLeft;
	private bool toTurnRight;

	/// <summary>
	/// Time.time when the death sequence began. Zero means it has not started yet.
	/// </summary>
	private float toOverTime;
	public int coinCount;

	private System.Random random;
	private TempleMap templeMap;
	private CameraController cameraController;
	private PowerupController powerupController;
	private InGameUI inGameUI;

	/// <summary>
	/// A gesture waits here until the next running frame, where updateInput acts on it once and
	/// resets it to none.
	/// </summary>
	public BlockDirection touchingDirection;

	SoundController soundController;

	// Use this for initialization
	void Start () {
		// Must be assigned before initRunner, which parents the spawned model to runner.transform.
		runner = gameObject;
		initRunner ();
	}

	// Update is called once per frame
	void Update () {
		updateGame ();
	}

	/// <summary>
	/// Spawns the selected character model, looks up every collaborator, and resets all run state
	/// so that the ready intro starts from a fresh game.
	/// </summary>
	void initRunner() {
		// The model is spawned at world (0, 0, -26) with no rotation, and keeps that world
		// position when it is parented below.
		GameObject runnerClone = Instantiate (runners[MainMenu.globalRunnerIndex],Vector3.forward * -26f, Quaternion.Euler(Vector3.zero));
		runnerClone.transform.parent = runner.transform;
		runnerAnimator = runnerClone.GetComponent<Animator> ();
		runnerAnimator.speed = 2f;
		monsterAnimator = monster.GetComponent<Animator> ();
		monsterAnimator.speed = 2.5f;

		target = GameObject.FindGameObjectWithTag("target");

		runnerTime = 0f;
		runnerSpeed = runnerSpeedInit;

		runnerDirection = BlockDirection.north;
		runnerMapLength = 0f;
		runnerBlock = null;
		lastTurnBlockIndex = -1;

		runnerStatus = RunnerStatus.run;
		gameStatus = GameStatus.ready;
		deadType = DeadType.none;

		stumbleCount = 0;
		stumbleStartTime = 0f;
		stumbling = false;

		tilt = 0f;

		jumpTime = jumpTimeInit;
		jumpStartY = 0f;
		jumpStartLength = 0f;
		jumpEndLength = 0f;

		slide = 0f;

		toTurnLeft = false;
		toTurnRight = false;

		toOverTime = 0f;
		coinCount = 0;

		random = new System.Random ();

		// TempleMap, CameraController and SoundController are all expected on the main camera. The
		// powerup controller must sit on this same object.
		templeMap = Camera.main.GetComponent<TempleMap> ();
		cameraController = Camera.main.GetComponent<CameraController> ();
		inGameUI = GameObject.FindGameObjectWithTag ("inGameUI").GetComponent<InGameUI>();
		powerupController = runner.GetComponent<PowerupController> ();

		touchingDirection = BlockDirection.none;

		soundController = Camera.main.gameObject.GetComponent<SoundController> ();
		// The preference is stored as a string and compared with Constants.True. When the key is
		// missing, sound defaults to enabled.
		soundController.soundEnabled = PlayerPrefs.GetString (Constants.Key_soundEnabled, Constants.True) == Constants.True;

		runnerAnimator.SetBool("Run", true);
		monsterAnimator.SetFloat ("Speed", 1f);
		soundController.playMainBg ();
		soundController.playRunningBg ();
	}

	/// <summary>
	/// Only ready, running and toOver change anything. In pause, resume and over the runner, camera
	/// and monster stay frozen because nothing here moves them.
	/// </summary>
	void updateGame() {
		if (gameStatus == GameStatus.ready) {
			updateReady ();
		} else if (gameStatus == GameStatus.running) {
			updateRunning ();
		} else if (gameStatus == GameStatus.pause) {
			doNothing ();
		} else if (gameStatus == GameStatus.resume) {
			doNothing ();
		} else if (gameStatus == GameStatus.toOver) {
			updateToOver ();
		} else if (gameStatus == GameStatus.over) {
			updateOver ();
		}
	}

	/// <summary>
	/// Scripted intro in three phases by runnerTime. Before 1 s the camera tracks the runner's z
	/// and looks straight at it. From 1 s to 1.5 s the look-at target slides 1.2 offsets ahead.
	/// After that the camera switches to smoothFollow.
	/// </summary>
	void updateReady () {
		runnerTime += Time.deltaTime;

		// The same per-frame step formula as updateRunning, without the 1.2 clamp.
		Vector3 step = Helper.directionToOffset (runnerDirection) / 5f * runnerSpeed * Time.deltaTime;
		runner.transform.position = runner.transform.position + step;

		// The monster covers step - step/10, so it falls behind by a tenth of a step each frame.
		// After 1.5 s this grows to a sixth, so the chaser drops back faster once the camera
		// starts following.
		if (runnerTime < 1f) {
			monster.transform.position = monster.transform.position + step - step/10f;
			Camera.main.transform.position = new Vector3 (Camera.main.transform.position.x, Camera.main.transform.position.y, runner.transform.position.z);
			Camera.main.transform.LookAt (runner.transform);

			target.transform.position = runner.transform.position;
		} else if (runnerTime >= 1f && runnerTime < 1.5f) {
			monster.transform.position = monster.transform.position + step - step/10f;
			target.transform.position = Vector3.Lerp (runner.transform.position, runner.transform.position + Helper.directionToOffset (runnerDirection) * 1.2f, (runnerTime - 1f) / 0.5f);
			Camera.main.transform.LookAt (target.transform);
		} else {
			monster.transform.position = monster.transform.position + step - step/6f;
			target.transform.position = runner.transform.position + Helper.directionToOffset (runnerDirection) * 1.2f;
			target.transform.rotation = runner.transform.rotation;

			cameraController.smoothFollow (Camera.main, target.transform, new Vector3 (1f, 4f, 1f), runnerStatus, runnerTime);
		
			// Hand-off to running when z reaches 7.5. Map length starts at z - 2.5, so 5 at
			// exactly 7.5, and block 0 becomes the current block. The monster stays hidden until a
			// stumble brings it back.
			if (runner.transform.position.z >= 7.5f) {
				runnerBlock = templeMap.blocks [0];
				runnerMapLength = runner.transform.position.z - 2.5f;
				gameStatus = GameStatus.running;
				runnerTime = 0f;

				monster.SetActive (false);
				templeMap.destroyStartBlocks ();
				inGameUI.activeInGame ();
			}
		}
	}

	/// <summary>
	/// Death is checked before any movement, and the method returns at once on death, so the
	/// recover snapshot is the last live position. Under invincibility no death check runs at all.
	/// </summary>
	void updateRunning () {
		if (autoRun || powerupController.isInvincibleOn) {
			updateAutoRun ();
		} else if (checkDead ()) {
			gameStatus = GameStatus.toOver;
			runnerRecoverPosition = runner.transform.position;
			runnerRecoverRotation = runner.transform.rotation;
			return;
		}

		updateInput ();
		updateTilt ();
		updateStumble ();

		// Example: at 3000 units the speed is 12 + 3 = 15, and the 20 cap is reached at 8000
		// units.
		runnerSpeed = runnerSpeedInit + runnerMapLength / 1000f * 1f;
		if (runnerSpeed > runnerSpeedMax) {
			runnerSpeed = runnerSpeedMax;
		}

		// Invincibility runs at 22. In its last 1.2 s the speed blends back to the normal speed.
		// With 0.6 s left, t = 1 - 0.6 / 1.2 = 0.5, which gives the midpoint.
		if (powerupController.isInvincibleOn) {
			float normalSpeed = runnerSpeed;
			runnerSpeed = runnerSpeedMax + 2f;
			if (Time.time - powerupController.invincibleStartTime > powerupController.invincibleLastTime - 1.2f) {
				float t = 1f - (powerupController.invincibleStartTime + powerupController.invincibleLastTime - Time.time) / 1.2f;
				runnerSpeed = Mathf.Lerp (runnerSpeedMax + 2f, normalSpeed, t);
			}
		}

		// A single frame may advance at most 1.2 units, so a long frame cannot carry the runner
		// further than that in one step.
		Vector3 delta = Helper.directionToOffset (runnerDirection) / 5f * runnerSpeed * Time.deltaTime;
		if (delta.magnitude > 1.2f) {
			delta = Vector3.ClampMagnitude (delta, 1.2f);
		}
		// Only the magnitude is added, so map length grows the same way in every heading.
		runnerMapLength += delta.magnitude;
		runner.transform.position = runner.transform.position + delta;

		target.transform.position = runner.transform.position + Helper.directionToOffset (runnerDirection) * 1.2f;
		target.transform.rotation = runner.transform.rotation;
		cameraController.smoothFollow (Camera.main, target.transform, Vector3.zero, runnerStatus, 0f);

		// Block advance. On a left, right or T block the runner stays on that block while still
		// heading in the block's own direction, which means it has not turned yet. checkDead's
		// turn test then catches it.
		if (!runnerBlock.isOnBlock (runnerMapLength)) {
			bool toNextBlock = true;

			if (runnerBlock.type == BlockType.left || 
				runnerBlock.type == BlockType.right || 
				runnerBlock.type == BlockType.T) {
				if (runnerDirection == runnerBlock.direction) {
					toNextBlock = false;
				}
			}

			if (toNextBlock) {
				runnerBlock = templeMap.blocks [runnerBlock.index + 1];
				// Resync against the new block. Standing 2.0 units from its origin gives
				// startLength + 0.5, which discards drift from the old length, such as the
				// distance lost cutting a corner.
				runnerMapLength = runnerBlock.startLength + (2.5f - Vector3.Distance(runnerBlock.origin, runner.transform.position));
			}
		}		
	}

	void doNothing() {
	}

	/// <summary>
	/// Sideways movement within the lane. On stone and stone bridge the free zone narrows from 1.5
	/// to 0.2 units from the centre line, and beyond it only moves back toward the centre are
	/// applied.
	/// </summary>
	void updateTilt () {
		float tolerateDistance = 1.5f;
		if (runnerBlock.material == BlockMaterial.stoneBridge || runnerBlock.material == BlockMaterial.stone) {
			tolerateDistance = 0.2f;
		}

		float centerTolerance = 0.08f;
		float tiltSpeed = 0.2f;

		Vector3 tiltDirection = Helper.directionToTilt (runnerDirection);
		// After turning on a turn block, the runner already runs along the next block's axis, so
		// that block's origin gives the lane centre.
		Block centerBlock = runnerBlock;
		if (runnerBlock.type == BlockType.left || 
			runnerBlock.type == BlockType.right || 
			runnerBlock.type == BlockType.T) {
			if (runnerDirection != runnerBlock.direction) {
				centerBlock = templeMap.blocks [runnerBlock.index + 1];
			}
		}

		// Neutral tilt nudges the runner 0.05 per frame toward the centre line and stops within
		// 0.08 of it.
		if (Mathf.Abs(tilt) <= 0.09) {
			if (runnerDirection == BlockDirection.north || runnerDirection == BlockDirection.south) {
				if (Mathf.Abs (runner.transform.position.x - centerBlock.origin.x) <= centerTolerance) {
					return;
				}
				float delta = centerBlock.origin.x > runner.transform.position.x ? 0.05f : -0.05f;
				runner.transform.position = new Vector3 (runner.transform.position.x + delta, runner.transform.position.y, runner.transform.position.z);
			} else if (runnerDirection == BlockDirection.east || runnerDirection == BlockDirection.west) {
				if (Mathf.Abs (runner.transform.position.z - centerBlock.origin.z) <= centerTolerance) {
					return;
				}
				float delta = centerBlock.origin.z > runner.transform.position.z ? 0.05f : -0.05f;
				runner.transform.position = new Vector3 (runner.transform.position.x, runner.transform.position.y, runner.transform.position.z + delta);
			}
		} else {
			// Example on stone: at 0.3 off centre, which is at least 0.2, a tilt step is applied
			// only if it lands closer than 0.3 to the centre. Otherwise the runner does not move.
			Vector3 delta = tiltDirection * tiltSpeed * tilt;
			Vector3 newPosition = runner.transform.position + delta;

			if (runnerDirection == BlockDirection.north || runnerDirection == BlockDirection.south) {
				// North and south headings measure the offset along x. East and west headings
				// measure it along z.
				if (Mathf.Abs (runner.transform.position.x - centerBlock.origin.x) >= tolerateDistance) {
					if (Mathf.Abs (newPosition.x - centerBlock.origin.x) < Mathf.Abs (runner.transform.position.x - centerBlock.origin.x)) {
						runner.transform.position = newPosition;							
					} else {
						return;
					}
				} else {
					runner.transform.position = newPosition;
				}
			} else if (runnerDirection == BlockDirection.east || runnerDirection == BlockDirection.west) {
				if (Mathf.Abs (runner.transform.position.z - centerBlock.origin.z) >= tolerateDistance) {
					if (Mathf.Abs (newPosition.z - centerBlock.origin.z) < Mathf.Abs (runner.transform.position.z - centerBlock.origin.z)) {
						runner.transform.position = newPosition;	
					} else {
						return;
					}
				} else {
					runner.transform.position = newPosition;
				}
			}
		}
	}

	/// <summary>
	/// Consumes the gesture, advances the current jump or slide, and then tries any pending turn.
	/// The turn is tried after the movement state has been updated.
	/// </summary>
	void updateInput() {
		if (touchingDirection != BlockDirection.none) {
			if (touchingDirection == BlockDirection.north) {
				if (runnerStatus == RunnerStatus.run) {
					// At speed 20, jumpTime starts at -0.51 * 12 / 20 = -0.306. realTime rescales
					// it back to -0.51, so the arc keeps its shape but is covered in less time.
					// The animator speed scales by the same ratio, giving 20 / 12 * 1.4, about
					// 2.33.
					jumpTime = jumpTimeInit * runnerSpeedInit / runnerSpeed;
					jumpStartY = runnerBlock.origin.y;
					// These two block types start the jump arc from y 0 rather than from the
					// block's origin height.
					if (runnerBlock.type == BlockType.templeToWood || runnerBlock.type == BlockType.templeToStoneBridge) {
						jumpStartY = 0;
					}
					jumpStartLength = runnerMapLength;
					runnerStatus = RunnerStatus.jump;

					soundController.playJump (runner.transform.position, MainMenu.globalRunnerIndex);

					runnerAnimator.SetBool ("Run", false);
					runnerAnimator.SetBool ("Jump", true);
					runnerAnimator.speed = (jumpTimeInit / jumpTime) * 1.4f;
				}
			} else if (touchingDirection == BlockDirection.south) {
				if (runnerStatus == RunnerStatus.run) {
					// Jump and slide can only begin from the run state. A gesture that arrives
					// mid-jump or mid-slide is dropped when touchingDirection is cleared.
					slide = 0f;
					runner.transform.rotation = Helper.directionToSlide (runnerDirection);
					runnerStatus = RunnerStatus.slide;

					runnerAnimator.SetBool ("Run", false);
				}
			} else if (touchingDirection == BlockDirection.west) {
				// Sideways swipes only set a request. Whether it becomes a turn or a stumble is
				// decided below, on this or a later frame.
				toTurnLeft = true;
				toTurnRight = false;
			} else if (touchingDirection == BlockDirection.east) {
				toTurnRight = true;
				toTurnLeft = false;
			}

			touchingDirection = BlockDirection.none;
		}

		if (runnerStatus == RunnerStatus.run) {
		} else if (runnerStatus == RunnerStatus.jump) {
			// Capping each frame's advance at 0.1 keeps a frame stall from jumping far along the
			// arc.
			jumpTime = jumpTime + (Time.deltaTime < 0.1f ? Time.deltaTime : 0.1f);
			float stoneWoodY = 0;
			if (runnerBlock.material == BlockMaterial.wood || 
				runnerBlock.material == BlockMaterial.stone || 
				runnerBlock.material == BlockMaterial.stoneBridge) {
				stoneWoodY = TempleMap.stoneWoodY;
			}
			// The ground is TempleMap.stoneWoodY on wood, stone and stone bridge blocks and 0
			// elsewhere. Landing requires being past the peak and at or below the ground, and y is
			// then snapped to the ground.
			if (runner.transform.position.y <= stoneWoodY && jumpTime > 0) {
				jumpEndLength = runnerMapLength;
				runnerAnimator.speed = 2f;
				soundController.play (soundController.jumpEnd, runner.transform.position);

				runnerAnimator.SetBool ("Jump", false);
				runnerAnimator.SetBool ("Run", true);
				runnerStatus = RunnerStatus.run;

				runner.transform.position = new Vector3(runner.transform.position.x, stoneWoodY, runner.transform.position.z);
			} else {
				float jumpHeight = 1f;
				// Jumps from the bridge or wood back to temple blocks reach 2.1 times the normal
				// height.
				if (runnerBlock.type == BlockType.stoneBridgeToTemple || runnerBlock.type == BlockType.woodToTemple) {
					jumpHeight *= 2.1f;
				}
				// Height is -9.61 * realTime² + 2.5, scaled by jumpHeight. At realTime -0.51 this
				// is about 2.5 - 2.4996, so nearly zero. It peaks at 2.5 when realTime is 0.
				float realTime = jumpTime * runnerSpeed / runnerSpeedInit;
				Vector3 addHeight = Vector3.up * (-9.61f * realTime * realTime + 2.5f) * jumpHeight;
				if (jumpTime < 0) {
					runner.transform.position = new Vector3(runner.transform.position.x, jumpStartY + addHeight.y, runner.transform.position.z);
				} else {
					runner.transform.position = new Vector3(runner.transform.position.x, jumpStartY + addHeight.y, runner.transform.position.z);
				}
			}
		} else if (runnerStatus == RunnerStatus.slide) {
			slide = slide + (Time.deltaTime < 0.1f ? Time.deltaTime : 0.1f);

			// Finishing a slide restores the running rotation and animation. The slide rotation
			// was set when the slide began.
			if (slide >= slideMax * runnerSpeedInit / runnerSpeed) {		
				runnerAnimator.SetBool ("Run", true);
				runnerAnimator.speed = 2f;
				runner.transform.rotation = Helper.directionToRotate (runnerDirection);
				runnerStatus = RunnerStatus.run;
			}
		}

		// A turn that canToTurn accepts is held until the runner is at least 2.4 units into a
		// matching turn block. An early swipe made up to 6 units before the corner therefore waits
		// and fires on arrival. A rejected turn becomes a stumble at once.
		if (toTurnLeft) {
			if (canToTurn (BlockType.left)) {
				if (runnerMapLength - runnerBlock.startLength >= 2.4) {
					if (runnerBlock.type == BlockType.left || 
						runnerBlock.type == BlockType.T) {
						runnerDirection = Helper.turnLeft (runnerDirection);
						runner.transform.rotation = Helper.directionToRotate (runnerDirection);

						// On a T block the map is told which branch was taken, along with the new
						// heading.
						if (runnerBlock.type == BlockType.T) {
							templeMap.chooseAfterT (Constants.LEFT, runnerDirection);
						}

						toTurnLeft = false;
						soundController.play (soundController.turn, runner.transform.position);
					}
				}
			} else {
				// The request is cleared after the stumble, so each mistaken swipe counts only
				// once.
				startStumble ();
				toTurnLeft = false;
			}
		} else if (toTurnRight) {		
			if (canToTurn (BlockType.right)) {
				if (runnerMapLength - runnerBlock.startLength >= 2.4) {
					if (runnerBlock.type == BlockType.right || 
						runnerBlock.type == BlockType.T) {
						runnerDirection = Helper.turnRight (runnerDirection);
						runner.transform.rotation = Helper.directionToRotate (runnerDirection);

						if (runnerBlock.type == BlockType.T) {
							templeMap.chooseAfterT (Constants.RIGHT, runnerDirection);
						}

						toTurnRight = false;
						soundController.play (soundController.turn, runner.transform.position);
					}
				}
			} else {
				startStumble ();
				toTurnRight = false;
			}
		}
	}

	/// <summary>
	/// Valid only while the runner is still heading in the current block's direction. Either the
	/// current block turns the requested way (or is a T), or the next block does and its origin is
	/// within 6 units. After a turn the headings differ, so a second swipe on the same corner
	/// returns false and stumbles.
	/// </summary>
	bool canToTurn(BlockType direction) {
		float toleranceDistance = 6f;
		if ((direction == BlockType.left || direction == BlockType.right)) {
			if (runnerDirection == runnerBlock.direction) {
				if (runnerBlock.type == direction || runnerBlock.type == BlockType.T) {
					return true;
				} else {
					// Needs a block after the current one in templeMap.blocks.
					Block nextBlock = templeMap.blocks [runnerBlock.index + 1];
					if (nextBlock.type == direction || nextBlock.type == BlockType.T) {
						if (Vector3.Distance (runner.transform.position, nextBlock.origin) <= toleranceDistance) {
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Debounced to one stumble per 0.5 s. checkDead calls this every frame while the runner is
	/// inside a wood-foot zone, so staying there longer than 0.5 s adds a second stumble, and the
	/// next death check ends the run.
	/// </summary>
	void startStumble () {
		float time = 0.5f;
		if (Time.time - stumbleStartTime > time) {
			Debug.Log ("startStumble "+ runnerDirection +" " + runnerBlock.type +" "+ runnerMapLength +" "+ runnerBlock.startLength);
			soundController.howl ();

			// The monster reappears, scaled down to 0.8, and follows behind the runner until
			// updateStumble hides it.
			stumbleCount = stumbleCount + 1;
			stumbleStartTime = Time.time;
			stumbling = true;
			monster.SetActive (true);
			monster.transform.localScale = Vector3.one * 0.8f; // set small
			monsterAnimator.SetFloat ("Speed", 1f);

			cameraController.shakeCamera ();
		}
	}

	void updateStumble() {
		// Invincibility wipes every pending stumble at once and dismisses the monster.
		if (stumbling && powerupController.isInvincibleOn) {
			stumbleCount = 0;
			stumbling = false;
			monster.SetActive (false);
			monster.transform.localScale = Vector3.one * 1.2f; // recover
		}

		if (stumbling) {			
			// The monster is kept a third of a direction offset behind the runner, facing the same
			// way.
			monster.transform.position = runner.transform.position - Helper.directionToOffset (runnerDirection) / 3f;
			monster.transform.rotation = runner.transform.rotation;
		}

		// Six seconds after the latest stumble, one stumble is forgiven, not clamped below zero.
		// Example: stumbles at 10 s and 17 s leave the count at 1, because it fell to 0 at 16 s.
		// Stumbles at 10 s and 14 s reach 2.
		if (Time.time - stumbleStartTime >= stumbleTimeLast && stumbling) {
			stumbleCount = stumbleCount - 1 >= 0 ? stumbleCount - 1 : 0;
			stumbling = false;
			monster.SetActive (false);
			monster.transform.localScale = Vector3.one * 1.2f; // recover
		}
	}

	/// <summary>
	/// Called once, when the death sequence hands over to the over state.
	/// </summary>
	void showAd() {
		Admob.showInterstisial ();
	}

	/// <summary>
	/// Death sequence timeline: the first second plays the animation for the current deadType, the
	/// next 0.8 s holds still, and after 1.8 s the state switches to over and an ad is shown.
	/// </summary>
	void updateToOver() {
		// Zero marks the first frame of the sequence. That frame stamps the start time and stops
		// the run animation.
		if (toOverTime == 0) {
			runnerAnimator.SetBool ("Run", false);
			toOverTime = Time.time;
		}

		// toOverTime is reset so that a later death sequence starts again from its first-frame
		// branch.
		if (Time.time - toOverTime > 1.8f) {
			soundController.stopRunningBg ();
			gameStatus = GameStatus.over;
			toOverTime = 0f;
			showAd ();
		} else if (Time.time - toOverTime > 1f) {
		} else if (deadType == DeadType.stumble) {
			// The stumble death shows the monster catching the runner. The Action trigger is set
			// only while the monster is in its Locomotion state.
			monster.SetActive (true);
			if (monsterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Locomotion")) {
				monsterAnimator.SetInteger ("Action", 1);
			}

			runner.transform.Rotate (Helper.deadRotation (runnerDirection) * 1.5f);
			runner.transform.position = runner.transform.position + Helper.directionToOffset (runnerDirection) / 60f;
			monster.transform.position = runner.transform.position - Helper.directionToOffset (runnerDirection) / 4f;
		} else if (deadType == DeadType.edge) {
			// Edge fall: the runner keeps drifting forward while sinking 0.25 per frame and
			// leaning toward the open side, which is 1.5 times the tilt direction on leftEdge and
			// the reverse on rightEdge.
			runner.transform.position = runner.transform.position + Helper.directionToOffset (runnerDirection) / 60f;

			Vector3 left_or_right = Helper.directionToTilt (runnerDirection);
			if (runnerBlock.type == BlockType.leftEdge) {
				left_or_right *= 1.5f;
			} else if (runnerBlock.type == BlockType.rightEdge) {
				left_or_right *= -1.5f;
			}
			Vector3 lean = new Vector3 (0, -0.25f, 0) + left_or_right / 20f;
			runner.transform.position = runner.transform.position + lean;
		} else if (deadType == DeadType.foot || deadType == DeadType.cut) {
			// Foot and cut deaths tip the runner one way while it drifts forward.
			runner.transform.Rotate (Helper.deadRotation (runnerDirection) * 1.5f);
			runner.transform.position = runner.transform.position + Helper.directionToOffset (runnerDirection) / 60f;
		} else if (deadType == DeadType.head) {
			// Head hits tip it the opposite way.
			runner.transform.Rotate (Helper.deadRotation (runnerDirection) * -1.5f);
			runner.transform.position = runner.transform.position + Helper.directionToOffset (runnerDirection) / 60f;
		} else {
			// Remaining death types, including turnWater and gapWater, drop straight down 0.25 per
			// frame.
			runner.transform.position = runner.transform.position + Helper.directionToOffset (runnerDirection) / 60f;
			Vector3 fall = new Vector3 (0, -0.25f, 0);
			runner.transform.position = runner.transform.position + fall;
		}
		// For the first second the camera creeps forward after the runner. The status check skips
		// this on the frame that switched to over.
		if (Time.time - toOverTime <= 1f && gameStatus == GameStatus.toOver) {
			Camera.main.transform.position = Camera.main.transform.position + Helper.directionToOffset (runnerDirection) / 90f;
		}
	}

	void updateOver() {
	}

	/// <summary>
	/// Runs every independent hazard test for the current block, with no early exit. A later test
	/// overwrites deadType, and wood feet only add stumbles. Most hazards are deadly only in the
	/// block's middle band. Example: a spinCut block starting at 100 with length 10 is deadly only
	/// between 101.6 and 108.4.
	/// </summary>
	bool checkDead() {
		bool isOver = false;
		BlockMaterial material = runnerBlock.material;
		BlockType type = runnerBlock.type;

		// Two stumbles not yet forgiven end the run.
		if (stumbleCount >= 2) {
			deadType = DeadType.stumble;
			isOver = true;

			soundController.playHit (runner.transform.position, MainMenu.globalRunnerIndex);
		} 

		// The runner is still on a turn block 4.2 units past its start (3.4 on stone and stone
		// bridge) without having turned correctly, so it runs off into the water.
		if (Helper.isTurnBlock (type)) {
			float toleranceEndLength = 4.2f;
			if (material == BlockMaterial.stoneBridge || material == BlockMaterial.stone) {
				toleranceEndLength = 3.4f;
			}
			if (runnerMapLength >= runnerBlock.startLength + toleranceEndLength && 
				!Helper.turnCorrect (runnerDirection, type, runnerBlock.direction)) {
				deadType = DeadType.turnWater;
				isOver = true;

				soundController.playFall (runner.transform.position, MainMenu.globalRunnerIndex);
			}
		} 

		if (type == BlockType.leftEdge || type == BlockType.rightEdge) {
			if (runnerStatus != RunnerStatus.jump) {
				float toleranceEndLength = 3.4f;
				float toleranceSideLength = 0.5f;

				// Both points are rotated into the runner's frame, so x is the sideways offset
				// from the block centre whatever the heading. A leftEdge kills unless that offset
				// is below -0.5, and a rightEdge kills unless it is above 0.5.
				Vector3 begin = Helper.vector3Rotate (runnerBlock.origin, runnerDirection);
				Vector3 end = Helper.vector3Rotate (runner.transform.position, runnerDirection);
				float delta = (end - begin).x;
				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
					if (type == BlockType.leftEdge) {
						if (delta > -toleranceSideLength) {
							deadType = DeadType.edge;
							isOver = true;

							soundController.playFall (runner.transform.position, MainMenu.globalRunnerIndex);
						}
					} else {
						if (delta < toleranceSideLength) {
							deadType = DeadType.edge;
							isOver = true;

							soundController.playFall (runner.transform.position, MainMenu.globalRunnerIndex);
						}
					}
				}
			}
		}

		// Wood feet only trip the runner, using the opposite sideways test to the edges. A jump
		// avoids them entirely.
		if (type == BlockType.leftWoodFoot || type == BlockType.rightWoodFoot) {
			if (runnerStatus != RunnerStatus.jump) {
				float toleranceEndLength = 2.2f;
				float toleranceSideLength = 0.5f;

				Vector3 begin = Helper.vector3Rotate (runnerBlock.origin, runnerDirection);
				Vector3 end = Helper.vector3Rotate (runner.transform.position, runnerDirection);
				float delta = (end - begin).x;
				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
					if (type == BlockType.leftWoodFoot) {
						if (delta < toleranceSideLength) {
							startStumble ();
							soundController.playStumble (runner.transform.position, MainMenu.globalRunnerIndex);
						}
					} else {
						if (delta > -toleranceSideLength) {
							startStumble ();
							soundController.playStumble (runner.transform.position, MainMenu.globalRunnerIndex);
						}
					}
				}
			}
		}

		// Stone and wood feet, box-on-wood and spinning blades must be jumped. Head-height blocks
		// and stone archways must be slid under.
		if (type == BlockType.stoneFoot || type == BlockType.woodFoot) {
			if (runnerStatus != RunnerStatus.jump) {
				float toleranceEndLength = 1.7f;
				if (type == BlockType.woodFoot) {
					toleranceEndLength = 1.7f;
				}

				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
					deadType = DeadType.foot;
					isOver = true;

					soundController.playHit (runner.transform.position, MainMenu.globalRunnerIndex);
				}
			}
		}

		if (type == BlockType.boxOnWood) {
			if (runnerStatus != RunnerStatus.jump) {
				float toleranceEndLength = 6f;
				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
					deadType = DeadType.foot;
					isOver = true;

					soundController.playHit (runner.transform.position, MainMenu.globalRunnerIndex);
				}
			}
		}

		if (type == BlockType.spinCut) {
			if (runnerStatus != RunnerStatus.jump) {
				float toleranceEndLength = 1.6f;
				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
					deadType = DeadType.cut;
					isOver = true;

					soundController.playHit (runner.transform.position, MainMenu.globalRunnerIndex);
				}
			}
		}

		if (type == BlockType.head) {
			if (runnerStatus != RunnerStatus.slide) {
				float toleranceEndLength = 1.4f;
				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
					deadType = DeadType.head;
					isOver = true;

					soundController.playHit (runner.transform.position, MainMenu.globalRunnerIndex);
				}
			}
		}

		if (type == BlockType.stoneArchway) {
			if (runnerStatus != RunnerStatus.slide) {
				float toleranceEndLength = 6.8f;
				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
					deadType = DeadType.head;
					isOver = true;

					soundController.playHit (runner.transform.position, MainMenu.globalRunnerIndex);
				}
			}
		}

		// Gaps must be jumped. The safe margin at each end depends on the material, from 3.6 on
		// temple down to 2.6 on wood.
		if (type == BlockType.gap) {
			if (material == BlockMaterial.temple || material == BlockMaterial.stoneBridge || material == BlockMaterial.stone || material == BlockMaterial.wood) {
				if (runnerStatus != RunnerStatus.jump) {
					float toleranceEndLength = 3.6f;
					if (material == BlockMaterial.stoneBridge) {
						toleranceEndLength = 3.4f;
					} else if (material == BlockMaterial.stone) {
						toleranceEndLength = 3.3f;
					} else if (material == BlockMaterial.wood) {
						toleranceEndLength = 2.6f;
					}
					if (runnerMapLength > runnerBlock.startLength + toleranceEndLength && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength) {
						deadType = DeadType.gapWater;
						isOver = true;

						soundController.playFall (runner.transform.position, MainMenu.globalRunnerIndex);
					}
				}
			}
		}

		// Transition gaps use separate entry and exit margins. The stone bridge or wood side gets
		// the narrower margin.
		if (type == BlockType.templeToStoneBridge || type == BlockType.templeToWood || type == BlockType.stoneBridgeToTemple || type == BlockType.woodToTemple) {
			if (runnerStatus != RunnerStatus.jump) {
				float toleranceEndLength0 = 3.6f;
				float toleranceEndLength1 = 3.6f;
				if (type == BlockType.templeToStoneBridge) {
					toleranceEndLength1 = 3.4f;
				} else if (type == BlockType.templeToWood) {
					toleranceEndLength1 = 2.6f;
				} else if (type == BlockType.stoneBridgeToTemple) {
					toleranceEndLength0 = 3.4f;
				} else if (type == BlockType.woodToTemple) {
					toleranceEndLength0 = 2.6f;
				}
				if (runnerMapLength > runnerBlock.startLength + toleranceEndLength0 && runnerMapLength < runnerBlock.startLength + runnerBlock.length - toleranceEndLength1) {
					deadType = DeadType.gapWater;
					isOver = true;

					soundController.playFall (runner.transform.position, MainMenu.globalRunnerIndex);
				}
			}
		}

		// Runs at most once per run, because the caller switches to toOver. Impact deaths shake
		// the camera, and coins and truncated distance are saved before the animation starts.
		if (isOver) {
			if (deadType == DeadType.cut || deadType == DeadType.foot || deadType == DeadType.head) {
				cameraController.shakeCamera ();
			}
			CoinController.saveCoin (coinCount);
			MainMenu.saveStats ((int)runnerMapLength, coinCount);
		}
		return isOver;
	}

	/// <summary>
	/// Invincibility steering. The first time the runner, heading along a block, is told by
	/// needTurn that it must turn, a turn matching the block type is queued, with a T taking either
	/// side at 50% each. updateInput then performs the turn in the same frame.
	/// </summary>
	void updateAutoRun() {
		if (runnerBlock.index > lastTurnBlockIndex && 
			runnerDirection == runnerBlock.direction && 
			runnerBlock.needTurn (runnerMapLength)) {
			lastTurnBlockIndex = runnerBlock.index;
			if (runnerBlock.type == BlockType.right) {
				toTurnRight = true;
				toTurnLeft = false;
			} else if (runnerBlock.type == BlockType.left) {
				toTurnRight = false;
				toTurnLeft = true;
			} else if (runnerBlock.type == BlockType.T) {
				if (random.NextDouble () < 0.5) {
					toTurnRight = true;
					toTurnLeft = false;
				} else {
					toTurnRight = false;
					toTurnLeft = true;
				}
			}
		}

		// The target height is TempleMap.stoneWoodY when going from temple onto the bridge or
		// wood, and 0 when coming back.
		float stoneWoodY = 0;
		if (runnerBlock.type == BlockType.templeToStoneBridge || runnerBlock.type == BlockType.templeToWood) {
			stoneWoodY = TempleMap.stoneWoodY;
		}
		if (runnerBlock.type == BlockType.templeToStoneBridge || runnerBlock.type == BlockType.templeToWood || runnerBlock.type == BlockType.stoneBridgeToTemple || runnerBlock.type == BlockType.woodToTemple) {
			if (runner.transform.position.y != stoneWoodY) {
				// Height is interpolated over the 9 units after the block's first 3. Example for
				// temple to wood: 4.5 units in, y is half of stoneWoodY. Past 9 units y is set to
				// the target, and once it is reached no more updates are made.
				float runnerBlockDistance = runnerMapLength - runnerBlock.startLength - 3;
				float newY = 0f;
				if (runnerBlockDistance <= 9f) {
					float oldY = 0f;
					if (stoneWoodY == 0) {
						oldY = TempleMap.stoneWoodY;
					}
					newY = oldY + (stoneWoodY - oldY) * runnerBlockDistance / 9;
				} else {
					newY = stoneWoodY;
				}
				runner.transform.position = new Vector3(runner.transform.position.x, newY, runner.transform.position.z);
			}
		}
	}
}
