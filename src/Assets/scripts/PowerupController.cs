/*
 * Manages the magnet and invincibility pickups in a runner game, from placing them on the track to
 * timing their effects. `generate` is fed new blocks and places at most one pickup per block after
 * a randomly drawn track distance. `Update` pulses a placed pickup's scale, detects when the
 * runner touches it, and switches its effect on and later off. `destroy` hides a pickup once
 * blocks past it are removed. Static methods buy upgrades with saved coins, and the saved levels
 * set how long each effect lasts.
 */
using UnityEngine;
using System;

public class PowerupController : MonoBehaviour {

	public GameObject magnet;
	public GameObject invincible;

	RunnerController runnerController;
	ForceField3Y3 forceField3Y3;
	ParticleSystem magnetParticle;

	static readonly string Key_magnet = "magnetLevel";
	static readonly string Key_invincible = "invincibleLevel";

	/// <summary>
	/// A magnet effect lasts 8 seconds plus 3 per level, so level 2 gives 8 + 2*3 = 14 seconds.
	/// </summary>
	static readonly int magnetLastTimeInit = 8;
	static readonly int magnetLastTimeStep = 3;
	float magnetLastTime;

	/// <summary>
	/// An invincibility effect lasts 6 seconds plus 2 per level, so level 4 gives 6 + 4*2 = 14
	/// seconds.
	/// </summary>
	static readonly int invincibleLastTimeInit = 6;
	static readonly int invincibleLastTimeStep = 2;
	public float invincibleLastTime;

	/// <summary>
	/// The cost of reaching level i is at index i. The upgrade methods stop at level 4, so index 5
	/// is only read by the store text when the level is 4.
	/// </summary>
	public static readonly int[] magnetLevelCoins = 
		new int[] { 0, 1000, 2500, 6000, 10000, 0 };
	public static readonly int[] invincibleLevelCoins =
		new int[] { 0, 1500, 3500, 8000, 15000, 0 };

	public int magnetLevel;
	public int invincibleLevel;
	

	public bool isMagnetOn;
	float magnetStartTime;
	readonly float magnetScaleMin = 3;
	readonly float magnetScaleMax = 5;
	readonly float magnetScaleStepInit = 0.14f;

	public bool isInvincibleOn;
	public float invincibleStartTime;
	readonly float invincibleScaleMin = 4;
	readonly float invincibleScaleMax = 6;
	readonly float invincibleScaleStepInit = 0.14f;

	/// <summary>
	/// Holds the track distance needed before the next pickup can appear. Both pickups share this
	/// value, and 0 means a new distance must be drawn.
	/// </summary>
	float generateLength;
	bool magnetGenerated;
	float magnetGenerateLength;
	float magnetScale;
	float magnetScaleStep;
	
	bool invincibleGenerated;
	float invincibleGenerateLength;
	float invincibleScale;
	float invincibleScaleStep;
	int blinkCount;

	System.Random random;

	// Use this for initialization
	void Start () {
		runnerController = gameObject.GetComponent<RunnerController>();
		forceField3Y3 = gameObject.GetComponent<ForceField3Y3>();
		magnetParticle = GameObject.FindGameObjectWithTag ("particle").GetComponent<ParticleSystem>();
		magnetParticle.Stop ();

		magnet.SetActive(false);
		invincible.SetActive(false);

		// This must run before any pickup is collected, because it sets the effect durations from
		// the saved levels.
		loadPrefs();

		isMagnetOn = false;
		magnetStartTime = 0;

		isInvincibleOn = false;
		invincibleStartTime = 0;

		generateLength = 0;
		
		magnetGenerated = false;
		magnetGenerateLength = 0;
		magnetScale = magnetScaleMin;
		magnetScaleStep = magnetScaleStepInit;

		invincibleGenerated = false;
		invincibleGenerateLength = 0;
		invincibleScale = invincibleScaleMin;
		invincibleScaleStep = invincibleScaleStepInit;
		blinkCount = 0;

		random = new System.Random();
	}
	
	// Update is called once per frame
	void Update () {

		// Magnet scale
		if (magnetGenerated) {
			magnetScale += magnetScaleStep;
			magnet.transform.localScale = new Vector3 (magnetScale, magnetScale, magnetScale);
			if (magnetScale < magnetScaleMin) {
				magnetScaleStep = magnetScaleStepInit;
			}
			if (magnetScale > magnetScaleMax) {
				magnetScaleStep = -magnetScaleStepInit;
			}
		}

		// Invincible scale
		if (invincibleGenerated) {
			invincibleScale += invincibleScaleStep;
			invincible.transform.localScale = new Vector3 (invincibleScale, invincibleScale, invincibleScale);
			if (invincibleScale < invincibleScaleMin) {
				invincibleScaleStep = invincibleScaleStepInit;
			}
			if (invincibleScale > invincibleScaleMax) {
				invincibleScaleStep = -invincibleScaleStepInit;
			}
		}

		// Magnet disappear
		if (magnetGenerated && Mathf.Abs(runnerController.runnerMapLength - magnetGenerateLength) < 6
			&& Vector3.Distance(gameObject.transform.position, magnet.transform.position) < 1.6) {

			magnet.SetActive(false);

			isMagnetOn = true;
			magnetStartTime = Time.time;
			magnetParticle.Play ();
		}

		// Invincible disappear
		if (invincibleGenerated && Mathf.Abs(runnerController.runnerMapLength - invincibleGenerateLength) < 6
			&& Vector3.Distance(gameObject.transform.position, invincible.transform.position) < 1.6) {

			invincible.SetActive(false);
			isInvincibleOn = true;
			invincibleStartTime = Time.time;
			forceField3Y3.isOn = true;

			// Resetting the count starts each new blink phase in the same way.
			blinkCount = 0;
		}

		// Magnet last
		if (isMagnetOn) {
			if (Time.time - magnetStartTime > magnetLastTime) {

				isMagnetOn = false;
				magnetParticle.Stop ();
			}
		} else if (!isMagnetOn && magnetParticle.isPlaying) {
			magnetParticle.Stop ();
		}

		// Invincible last
		if (isInvincibleOn) {

			// During the last 1.2 seconds, the force field shows only on every third frame, which
			// makes it blink.
			if (Time.time - invincibleStartTime > invincibleLastTime - 1.2f) {
				blinkCount ++;
				if (blinkCount % 3 == 0) {
					forceField3Y3.isOn = true;
				} else {
					forceField3Y3.isOn = false;
				}
			}

			// After the time runs out, invincibility ends only while the runner is on a road block
			// with at least 7.5 units of that block still ahead. Until then it stays on, and the
			// field keeps blinking.
			if (Time.time - invincibleStartTime > invincibleLastTime) {

				Block block = runnerController.runnerBlock;
				if (block.type == BlockType.road && (block.startLength + block.length 
				- runnerController.runnerMapLength) >= 7.5f) {

					isInvincibleOn = false;
					forceField3Y3.isOn = false;
				}
			}
		}
		
	}

	public void generate (Block block) {

		// Only road blocks at least 15 units long are used, so a pickup placed 7.5 units in always
		// sits on road.
		if (block.type != BlockType.road ||
		    block.length < 15) {
			return;
		}
		
		// Magnet
		if (generateLength == 0) {
			generateLength = getRandomDistance();
		}

		// The gap is measured from where this pickup was last placed. On an eligible block, the
		// magnet is tried first with an 80% chance. On success the method returns, so one block
		// never gets both pickups.
		if (!magnetGenerated && block.startLength - magnetGenerateLength > generateLength) {
			double p = random.NextDouble();
			if (p < 0.8) {
				magnetGenerated = true;
				// Clearing the shared distance makes the next placement of either pickup wait for
				// a new random gap.
				generateLength = 0;
				magnetGenerateLength = block.startLength + 7.5f;
				
				magnet.transform.position = block.origin + Helper.directionToOffset(block.direction) + Vector3.up * 2.3f;
				magnet.transform.rotation = Helper.directionToMagnetRotate(block.direction);
				magnetScale = magnetScaleMin;
				magnetScaleStep = magnetScaleStepInit;
				magnet.transform.localScale = new Vector3 (magnetScale, magnetScale, magnetScale);
				
				magnet.SetActive(true);
				
				return;
			}
		}

		// Invincible
		if (generateLength == 0) {
			generateLength = getRandomDistance();
		}

		// The invincibility pickup is tried only if the magnet was not placed. It has a 60% chance
		// and reuses any distance drawn above.
		if (!invincibleGenerated && block.startLength - invincibleGenerateLength > generateLength) {
			double p2 = random.NextDouble();
			if (p2 < 0.6) {
				invincibleGenerated = true;
				generateLength = 0;
				invincibleGenerateLength = block.startLength + 7.5f;

				invincible.transform.position = block.origin + Helper.directionToOffset(block.direction) + Vector3.up * 2.3f;
				invincible.transform.rotation = Helper.directionToInvincibleRotate(block.direction);
				invincibleScale = invincibleScaleMin;
				invincibleScaleStep = invincibleScaleStepInit;
				invincible.transform.localScale = new Vector3 (invincibleScale, invincibleScale, invincibleScale);

				invincible.SetActive(true);

				return;
			}
		}

	}

	public void destroy (Block block) {
		
		// The pickup is hidden once a block starting past its track distance is passed in.
		if (magnetGenerated && block.startLength > magnetGenerateLength) {
			magnetGenerated = false;
			magnet.SetActive(false);
		}

		if (invincibleGenerated && block.startLength > invincibleGenerateLength) {
			invincibleGenerated = false;
			invincible.SetActive(false);
		}
		
	}

	public static bool upgradeMagnet () {
		int level = PlayerPrefs.GetInt (Key_magnet, 0);

		int newLevel = level + 1;
		// Once the level is already 4, the method returns true without charging any coins.
		if (newLevel >= 5) return true;

		int coinNeed = magnetLevelCoins [newLevel];
		int coinCount = PlayerPrefs.GetInt (Constants.Key_coinCount, 0);

		// If the player has too few coins, nothing is saved and the method returns false.
		if (coinCount < coinNeed) return false;
		PlayerPrefs.SetInt (Constants.Key_coinCount, coinCount - coinNeed);

		PlayerPrefs.SetInt (Key_magnet, newLevel);
		PlayerPrefs.Save ();

		return true;
	}

	public static bool upgradeShield () {
		int level = PlayerPrefs.GetInt (Key_invincible, 0);

		int newLevel = level + 1;
		if (newLevel >= 5) return true;
		
		int coinNeed = invincibleLevelCoins [newLevel];
		int coinCount = PlayerPrefs.GetInt (Constants.Key_coinCount, 0);
		
		if (coinCount < coinNeed) return false;
		PlayerPrefs.SetInt (Constants.Key_coinCount, coinCount - coinNeed);
		
		PlayerPrefs.SetInt (Key_invincible, newLevel);
		PlayerPrefs.Save ();
		
		return true;
	}

	public static int[] getTextForStore () {
		int magnetLevel = PlayerPrefs.GetInt (Key_magnet, 0);
		int invincibleLevel = PlayerPrefs.GetInt (Key_invincible, 0);

		int magnetTime = magnetLastTimeInit + magnetLevel * magnetLastTimeStep;
		int invincibleTime = invincibleLastTimeInit + invincibleLevel * invincibleLastTimeStep;

		// The array holds, in order: next magnet duration, next magnet cost, next invincibility
		// duration, next invincibility cost, magnet level, invincibility level. For example,
		// magnet level 1 gives a time of 11, shows 14 seconds, and shows a cost of 2500.
		return new int[] {magnetTime + magnetLastTimeStep, magnetLevelCoins[magnetLevel + 1], 
			invincibleTime + invincibleLastTimeStep, invincibleLevelCoins[invincibleLevel + 1],
			magnetLevel, invincibleLevel};
	}

	public static void reset () {
		PlayerPrefs.SetInt (Key_magnet, 0);
		PlayerPrefs.SetInt (Key_invincible, 0);
		PlayerPrefs.SetInt (Constants.Key_coinCount, 10000);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Draws a spawn gap: a 30% chance of 300–600, 20% of 500–900, 30% of 700–1200, and 20% of
	/// 1000–1600 track units.
	/// </summary>
	float getRandomDistance () {
		float p = (float) random.NextDouble();
		if (p < 0.3) {
			return 300 + 300 * (float) random.NextDouble();
		} else if (p < 0.5) {
			return 500 + 400 * (float) random.NextDouble();
		} else if (p < 0.8) {
			return 700 + 500 * (float) random.NextDouble();
		} else {
			return 1000 + 600 * (float) random.NextDouble();
		}
	}

	void loadPrefs () {
		magnetLevel = PlayerPrefs.GetInt (Key_magnet, 0);
		invincibleLevel = PlayerPrefs.GetInt (Key_invincible, 0);

		magnetLastTime = magnetLastTimeInit + magnetLevel * magnetLastTimeStep;
		invincibleLastTime = invincibleLastTimeInit + invincibleLevel * invincibleLastTimeStep;
	}

	void savePrefs () {
		PlayerPrefs.SetInt (Key_magnet, magnetLevel);
		PlayerPrefs.SetInt (Key_invincible, invincibleLevel);
		PlayerPrefs.Save ();
	}
}
