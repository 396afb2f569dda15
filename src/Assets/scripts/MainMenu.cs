/*
 * Runs the main menu scene. The camera first glides to a fixed point, then sways back and forth
 * around a center while the main menu is shown, and onButtonClick switches between the store,
 * stats and runner selection submenus. Coins, powerup levels, stats, the chosen runner and owned
 * runners all live in PlayerPrefs, read when a panel opens and written when something is bought or
 * chosen. Each frame, Update drives the camera stage, the monster howls, runner selection input
 * and animation, and the reward-video coin box. globalRunnerIndex publishes the confirmed runner
 * as a static.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// yAngle is a counter, not the camera's real angle; it bounces between these bounds by
    /// rotateStepInit per frame.
    /// </summary>
    private readonly float yAngleMin = 140;
    private readonly float yAngleMax = 220;
    private readonly float rotateStepInit = 0.2f;

    /// <summary>
    /// Static so the confirmed choice outlives this scene; it is only updated in Start and on
    /// runner-ok.
    /// </summary>
    public static int globalRunnerIndex;
    public int runnerIndex;
    /// <summary>
    /// Must not exceed the lengths of runners, targetCamPositions and runnerPrices, which are all
    /// indexed by runnerIndex.
    /// </summary>
    private readonly int runnerCount = 16;

    public GameObject mainMenu;
    public Text coinText;
    public GameObject rewardCoinBox;

    public GameObject store;
    public Text storeTotalCoinText;
    public Text storeMagnetTimeText;
    public Text storeMagnetCoinText;
    public Text storeInvincibleTimeText;
    public Text storeInvincibleCoinText;
    public Image[] magnetLevels;
    public Image[] invincibleLevels;

    public GameObject moreCoin;

    public GameObject statsMenu;
    public Text statsCoin;
    public Text statsLongestRun;
    public Text statsMostCoins;
    public Text statsTotalDistance;
    public Text statsTotalGames;
    public Text statsTotalCoins;

    private Vector3 moveStart;
    private Vector3 moveEnd;
    private float speed;
    private float distance;
    private float startTime;
    /// <summary>
    /// stageMove and stageRotate sequence the intro: the glide runs first, then the sway takes over
    /// for the rest of the scene.
    /// </summary>
    private bool stageMove;
    private bool stageRotate;
    private Vector3 rotateCenter;
    private float yAngle;
    private float rotateStep;
    private GameObject[] monsters;
    private SoundController soundController;
    /// <summary>
    /// Counts Locomotion detections so that only the first two trigger a howl.
    /// </summary>
    private int howlCount;
    private System.Random random = new System.Random();

    public Camera runnerCamera;
    public Vector3[] targetCamPositions;
    public GameObject[] runners;
    public Animator[] runnerAnimators;
    /// <summary>
    /// Seconds since the selected runner last started or stopped an idle gesture.
    /// </summary>
    private float runnerAnimationLastTime;

    public GameObject runnerMenu;
    public GameObject runnerMenuSub;
    public GameObject runnerLeft;
    public GameObject runnerRight;
    /// <summary>
    /// Starts true so that no swipe is read until a new touch begins on the runner menu.
    /// </summary>
    private bool inputProcessed;
    private Vector3 inputStart;
    private Vector3 inputEnd;
    public Text runnerPrice;
    public GameObject runnerOk;
    public GameObject runnerBuy;

    /// <summary>
    /// One price per runner index; the first four are free and always show Ok, and the rest cost
    /// 1000, 1500 or 2000 coins.
    /// </summary>
    private int[] runnerPrices = new int[] { 0, 0, 0, 0, 1000, 1000, 1000, 1000, 1500, 1500, 1500, 1500, 2000, 2000, 2000, 2000 };


    // Use this for initialization
    void Start()
    {
        // The saved index is clamped to 0..15, so a stored 20 becomes 15 and -3 becomes 0.
        runnerIndex = PlayerPrefs.GetInt(Constants.Key_runnerIndex, 0);
        if (runnerIndex < 0)
        {
            runnerIndex = 0;
        }
        else if (runnerIndex > runnerCount - 1)
        {
            runnerIndex = runnerCount - 1;
        }
        inputProcessed = true;
        globalRunnerIndex = runnerIndex;
        runnerCamera.transform.localPosition = targetCamPositions[runnerIndex];

        // The inspector array is replaced with animators fetched from runners, which therefore
        // needs at least runnerCount entries.
        runnerAnimators = new Animator[runnerCount];
        for (int i = 0; i < runnerCount; i++)
        {
            runnerAnimators[i] = runners[i].GetComponent<Animator>();
        }

        moveStart = transform.position;
        moveEnd = new Vector3(0, 4, -2);
        speed = 3;
        // With speed 3, a 6 unit distance takes 2 s; Lerp clamps the fraction at 1, so the glide
        // ends exactly on moveEnd.
        distance = Vector3.Distance(moveStart, moveEnd);
        startTime = Time.time;
        stageMove = true;
        stageRotate = false;
        rotateCenter = new Vector3(0, 0, -15);
        yAngle = 180;
        rotateStep = rotateStepInit;
        monsters = GameObject.FindGameObjectsWithTag("monster");
        soundController = Camera.main.gameObject.GetComponent<SoundController>();


        // Every panel stays hidden until the glide finishes and showMainMenu runs.
        mainMenu.SetActive(false);
        store.SetActive(false);
        moreCoin.SetActive(false);

        runnerMenu.SetActive(false);
        runnerMenuSub.SetActive(false);

        soundController.playMainBg();
        howlCount = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (stageMove)
        {
            float elapsedTime = (Time.time - startTime) * speed;
            float fractionOfSpace = elapsedTime / distance;
            transform.position = Vector3.Lerp(moveStart, moveEnd, fractionOfSpace);

            Camera.main.transform.LookAt(rotateCenter);
            // Ending the glide switches to the sway and shows the menu in the same frame.
            if (Vector3.Distance(transform.position, moveEnd) < 0.01)
            {
                stageMove = false;
                stageRotate = true;
                Camera.main.transform.LookAt(rotateCenter);
                showMainMenu();
            }
        }

        if (stageRotate)
        {
            yAngle = yAngle + rotateStep;
            // The camera turns by a third of the counter step, so the counter's 80 degree range is
            // about 26.7 real degrees; starting from 180, the counter takes 200 frames to reach
            // 220.
            Camera.main.transform.RotateAround(rotateCenter, Vector3.up, rotateStep / 3);
            Camera.main.transform.LookAt(rotateCenter);
            if (yAngle > yAngleMax)
            {
                rotateStep = -rotateStepInit;
            }
            if (yAngle < yAngleMin)
            {
                rotateStep = rotateStepInit;
            }
        }

        // Any monster found in Locomotion is switched to Action 5, and howlCount grows on each
        // such detection, so the howl plays only for the first two.
        foreach (GameObject monster in monsters)
        {
            Animator anim = monster.GetComponent<Animator>();
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Locomotion"))
            {
                anim.SetInteger("Action", 5);
                if (howlCount++ < 2)
                {
                    soundController.howl();
                }
            }
        }

        updateRunnerSelect();
        updateAdmobReward();
    }

    private void updateAdmobReward()
    {
        // The coin box is shown only while a reward video is loaded, and this is checked every
        // frame.
        if (Admob.rewardVideoLoaded)
        {
            rewardCoinBox.SetActive(true);
        }
        else
        {
            rewardCoinBox.SetActive(false);
        }

        if (Admob.toReward)
        {
            // The flag is cleared before the grant so the 100 coins are paid once per reward; the
            // menu's coin text is then refreshed.
            Admob.toReward = false;
            CoinController.saveCoin(100);
            coinText.text = "" + PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        }
    }

    private void updateRunnerSelect()
    {
        // Everything below (swipe, gestures, arrows and price) runs only while the runner menu is
        // open.
        if (!runnerMenu.activeSelf)
        {
            return;
        }
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                inputProcessed = false;
                inputStart = Input.GetTouch(0).position;
            }

            // A moving touch needs 20 pixels of horizontal travel and a released one only 3; once
            // a swipe fires, inputProcessed blocks the rest of that touch.
            if (Input.GetTouch(0).phase == TouchPhase.Moved && !inputProcessed)
            {
                inputEnd = Input.GetTouch(0).position;
                doTouch(inputStart, inputEnd, 20);
            }

            if (Input.GetTouch(0).phase == TouchPhase.Ended && !inputProcessed)
            {
                inputEnd = Input.GetTouch(0).position;
                doTouch(inputStart, inputEnd, 3);
            }
        }

        runnerAnimationLastTime += Time.deltaTime;
        // After more than 2 s in Idle the runner starts one of four gestures, each with a 1 in 4
        // chance; for example, a roll of 0.6 picks Happy.
        if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("Idle") && runnerAnimationLastTime > 2)
        {
            double value = random.NextDouble();
            if (value < 0.25)
            {
                runnerAnimators[runnerIndex].SetBool("Talking", true);
                runnerAnimationLastTime = 0;
            }
            else if (value < 0.5)
            {
                runnerAnimators[runnerIndex].SetBool("Wave Hand", true);
                runnerAnimationLastTime = 0;
            }
            else if (value < 0.75)
            {
                runnerAnimators[runnerIndex].SetBool("Happy", true);
                runnerAnimationLastTime = 0;
            }
            else
            {
                runnerAnimators[runnerIndex].SetBool("Shake Head", true);
                runnerAnimationLastTime = 0;
            }
        }
        else if (runnerAnimationLastTime > 4)
        {
            // After more than 4 s without the Idle branch firing, the bool for the matching
            // current state is cleared if one matches, and the timer restarts either way.
            if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("Talking"))
            {
                runnerAnimators[runnerIndex].SetBool("Talking", false);
            }
            else if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("WaveHand"))
            {
                runnerAnimators[runnerIndex].SetBool("Wave Hand", false);
            }
            else if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("Happy"))
            {
                runnerAnimators[runnerIndex].SetBool("Happy", false);
            }
            else if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("ShakeHead"))
            {
                runnerAnimators[runnerIndex].SetBool("Shake Head", false);
            }
            runnerAnimationLastTime = 0;
        }

        // The left arrow is hidden on the first runner and the right arrow on the last.
        if (runnerIndex == 0)
        {
            runnerLeft.SetActive(false);
            runnerRight.SetActive(true);
        }
        else if (runnerIndex == runnerCount - 1)
        {
            runnerLeft.SetActive(true);
            runnerRight.SetActive(false);
        }
        else
        {
            runnerLeft.SetActive(true);
            runnerRight.SetActive(true);
        }

        // A runner is unowned when the PlayerPrefs key Constants.Key_runnerHas plus the index is
        // missing or 0; a paid, unowned runner shows its price and Buy instead of Ok.
        if (runnerPrices[runnerIndex] > 0 && PlayerPrefs.GetInt(Constants.Key_runnerHas + runnerIndex, 0) == 0)
        {
            runnerPrice.gameObject.SetActive(true);
            runnerPrice.text = "" + runnerPrices[runnerIndex];
            runnerBuy.SetActive(true);
            runnerOk.SetActive(false);
        }
        else
        {
            runnerPrice.gameObject.SetActive(false);
            runnerBuy.SetActive(false);
            runnerOk.SetActive(true);
        }

        // The shown runner spins 0.9 degrees per frame while the camera slides toward its slot at
        // 30 units per second.
        runners[runnerIndex].transform.Rotate(new Vector3(0, 0.9f, 0));
        runnerCamera.transform.localPosition = Vector3.MoveTowards(runnerCamera.transform.localPosition, targetCamPositions[runnerIndex], 30 * Time.deltaTime);
    }

    /// <summary>
    /// Only the horizontal part of the swipe counts: a leftward swipe moves to the next runner and
    /// a rightward one to the previous.
    /// </summary>
    private void doTouch(Vector3 start, Vector3 end, int threshHold)
    {
        Vector2 diff = end - start;
        if (Mathf.Abs(end.x - start.x) >= threshHold)
        {
            inputProcessed = true;
            soundController.play(soundController.button);
            if (diff.x < 0)
            {
                showRunner(1);
            }
            else
            {
                showRunner(-1);
            }
        }
    }

    private void showRunner(int step)
    {
        // A step past either end is ignored, so swiping right on runner 0 changes nothing.
        int index = runnerIndex + step;
        if (index < 0 || index >= runnerCount)
        {
            return;
        }

        runnerIndex = index;
        // The index is saved at once, even before Ok or Buy, but globalRunnerIndex is only updated
        // on runner-ok.
        PlayerPrefs.SetInt(Constants.Key_runnerIndex, runnerIndex);
        PlayerPrefs.Save();
    }

    private void showMainMenu()
    {
        coinText.text = "" + PlayerPrefs.GetInt(Constants.Key_coinCount, 0);

        mainMenu.SetActive(true);
        store.SetActive(false);
        runnerMenu.SetActive(false);
        runnerMenuSub.SetActive(false);
    }

    private void showRunnerSelect()
    {
        mainMenu.SetActive(false);
        store.SetActive(false);
        runnerMenu.SetActive(true);
        runnerMenuSub.SetActive(true);
    }

    private void showStore()
    {
        storeTotalCoinText.text = "" + PlayerPrefs.GetInt(Constants.Key_coinCount, 0);

        // The array holds magnet time and cost, then invincible time and cost, at indices 0 to 3,
        // followed by the magnet and invincible levels at 4 and 5.
        int[] storeText = PowerupController.getTextForStore();
        storeMagnetTimeText.text = "" + storeText[0];
        storeMagnetCoinText.text = "" + storeText[1];
        storeInvincibleTimeText.text = "" + storeText[2];
        storeInvincibleCoinText.text = "" + storeText[3];

        int magnetLevel = storeText[4];
        int invincibleLevel = storeText[5];
        // All four level icons are cleared before the first level icons are lit, so each icon
        // array needs at least four entries and at least as many as its level.
        for (int i = 1; i <= 4; i++)
        {
            magnetLevels[i - 1].gameObject.SetActive(false);
            invincibleLevels[i - 1].gameObject.SetActive(false);
        }

        for (int i = 1; i <= magnetLevel; i++)
        {
            magnetLevels[i - 1].gameObject.SetActive(true);
        }
        for (int i = 1; i <= invincibleLevel; i++)
        {
            invincibleLevels[i - 1].gameObject.SetActive(true);
        }

        mainMenu.SetActive(false);
        store.SetActive(true);
        runnerMenu.SetActive(false);
        runnerMenuSub.SetActive(false);
    }

    private void showStats()
    {
        statsCoin.text = "" + PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        statsLongestRun.text = "" + PlayerPrefs.GetInt(Constants.Key_statsLongestRun, 0) + " m";
        statsMostCoins.text = "" + PlayerPrefs.GetInt(Constants.Key_statsMostCoins, 0);
        statsTotalDistance.text = "" + PlayerPrefs.GetInt(Constants.Key_statsTotalDistance, 0) + " m";
        statsTotalGames.text = "" + PlayerPrefs.GetInt(Constants.Key_statsTotalGames, 0);
        statsTotalCoins.text = "" + PlayerPrefs.GetInt(Constants.Key_statsTotalCoins, 0);

        mainMenu.SetActive(false);
        statsMenu.SetActive(true);
    }

    /// <summary>
    /// Bests are replaced only when beaten, and totals always grow; with a best of 500 m, a 420 m
    /// run leaves the best at 500 and adds 420 to the total distance.
    /// </summary>
    public static void saveStats(int distance, int coin)
    {
        int coinCount = PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        int statsLongestRun = PlayerPrefs.GetInt(Constants.Key_statsLongestRun, 0);
        int statsMostCoins = PlayerPrefs.GetInt(Constants.Key_statsMostCoins, 0);
        int statsTotalDistance = PlayerPrefs.GetInt(Constants.Key_statsTotalDistance, 0);
        int statsTotalGames = PlayerPrefs.GetInt(Constants.Key_statsTotalGames, 0);
        int statsTotalCoins = PlayerPrefs.GetInt(Constants.Key_statsTotalCoins, 0);

        if (distance > statsLongestRun)
        {
            PlayerPrefs.SetInt(Constants.Key_statsLongestRun, distance);
        }

        if (coin > statsMostCoins)
        {
            PlayerPrefs.SetInt(Constants.Key_statsMostCoins, coin);
        }

        PlayerPrefs.SetInt(Constants.Key_statsTotalDistance, statsTotalDistance + distance);
        PlayerPrefs.SetInt(Constants.Key_statsTotalGames, statsTotalGames + 1);
        PlayerPrefs.SetInt(Constants.Key_statsTotalCoins, statsTotalCoins + coin);
        PlayerPrefs.Save();
    }

    public void onButtonClick(string name)
    {
        switch (name)
        {
            // GameData is reset before the run scene loads.
            case "Play":
                GameData.reload();

                soundController.play(soundController.button);
                SceneManager.LoadScene(Constants.Scene_Run);
                break;
            case "Store":
                soundController.play(soundController.storeOpen);
                showStore();
                break;
            case "Stats":
                soundController.play(soundController.button);
                showStats();
                break;
            case "exit-store":
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                store.SetActive(false);

                showMainMenu();
                break;
            case "exit-stats":
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                store.SetActive(false);
                statsMenu.SetActive(false);

                showMainMenu();
                break;
            case "morecoin-ok":
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                break;
            case "magnet-upgrade":
                // On success the store is redrawn with the new levels and coins; on failure the
                // more-coin panel opens over it.
                if (PowerupController.upgradeMagnet())
                {
                    soundController.play(soundController.success);
                    showStore();
                }
                else
                {
                    soundController.play(soundController.fail);
                    moreCoin.SetActive(true);
                }
                break;
            case "shield-upgrade":
                if (PowerupController.upgradeShield())
                {
                    soundController.play(soundController.success);
                    showStore();
                }
                else
                {
                    soundController.play(soundController.fail);
                    moreCoin.SetActive(true);
                }
                break;

            case "runner-select":
                showRunnerSelect();
                soundController.play(soundController.button);
                break;
            case "runner-left":
                soundController.play(soundController.button);
                showRunner(-1);
                break;
            case "runner-right":
                soundController.play(soundController.button);
                showRunner(+1);
                break;
            case "runner-ok":
                // Confirming saves the index again and publishes it through globalRunnerIndex;
                // setting inputProcessed blocks swipe handling for the touch in progress.
                PlayerPrefs.SetInt(Constants.Key_runnerIndex, runnerIndex);
                PlayerPrefs.Save();

                soundController.play(soundController.button);
                globalRunnerIndex = runnerIndex;
                inputProcessed = true;
                showMainMenu();
                break;
            case "runner-back":
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                showMainMenu();
                inputProcessed = true;
                break;
            // The button sound plays first, and a shortfall adds the fail sound and the more-coin
            // panel. A purchase changes only PlayerPrefs, and the next updateRunnerSelect swaps
            // Buy for Ok.
            case "runner-buy":
                soundController.play(soundController.button);
                int price = runnerPrices[runnerIndex];
                int coin = PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
                if (coin < price)
                {
                    soundController.play(soundController.fail);
                    moreCoin.SetActive(true);
                }
                else
                {
                    PlayerPrefs.SetInt(Constants.Key_coinCount, coin - price);
                    PlayerPrefs.SetInt(Constants.Key_runnerHas + runnerIndex, 1);
                    PlayerPrefs.Save();
                }

                break;

            case "free-coin":
                soundController.play(soundController.button);
                // The coins arrive later, through Admob.toReward in updateAdmobReward, rather than
                // here.
                Admob.showRewardVideo();
                break;
            default:
                break;
        }
    }
}
