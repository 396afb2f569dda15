/*
 * Drives the in-run HUD and its three overlay panels from the RunnerController's gameStatus. Start
 * hides every panel and caches the TempleMap, the SoundController and the tagged runner's
 * controller. Update then polls gameStatus each frame: while running it refreshes the coin and
 * distance text, while resuming it runs a three-step countdown, and once over it fills the results
 * panel. The buttons either change gameStatus (Pause, Resume) or reload GameData and switch scenes
 * (Restart, Back), so the button handler and the Update branches share gameStatus and resumeTime
 * as their state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InGameUI : MonoBehaviour
{

    public GameObject inGame;
    public GameObject pauseMenu;
    public GameObject overMenu;

    public GameObject resumeCountdown;
    public Text coinText;
    public Text meterText;
    public Text countdownText;
    /// <summary>
    /// Time.time when Resume was pressed; the countdown in Update measures from it.
    /// </summary>
    private float resumeTime;


    public Text overCoinText;
    public Text overMeterText;


    private GameObject runner;
    private RunnerController runnerController;
    private TempleMap templeMap;

    private SoundController soundController;

    // Use this for initialization
    void Start()
    {
        templeMap = Camera.main.GetComponent<TempleMap>();
        soundController = Camera.main.gameObject.GetComponent<SoundController>();

        // Requires an object tagged Constants.Runner_tag that carries a RunnerController,
        // otherwise the GetComponent call fails.
        runner = GameObject.FindGameObjectWithTag(Constants.Runner_tag);
        runnerController = runner.GetComponent<RunnerController>();

        resumeTime = 0;

        // Every panel starts hidden, including the HUD, which stays off until activeInGame is
        // called.
        inGame.SetActive(false);
        pauseMenu.SetActive(false);
        overMenu.SetActive(false);
        resumeCountdown.SetActive(false);
    }

    public void activeInGame()
    {
        inGame.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        if (runnerController.gameStatus == GameStatus.running)
        {
            coinText.text = "" + runnerController.coinCount;
            // The cast truncates the distance, so 123.9 shows as "123 m".
            meterText.text = "" + (int)runnerController.runnerMapLength + " m";
        }
        else if (runnerController.gameStatus == GameStatus.resume)
        {
            // The 2.4 s countdown is split into thirds: up to 0.8 s shows "3", up to 1.6 s "2",
            // and up to 2.4 s "1"; 1.0 s after Resume the second branch shows "2".
            float sec = 2.4f;
            if (Time.time - resumeTime <= sec * 1 / 3)
            {
                countdownText.text = "3";
            }
            else if (Time.time - resumeTime <= sec * 2 / 3)
            {
                countdownText.text = "2";
            }
            else if (Time.time - resumeTime <= sec)
            {
                countdownText.text = "1";
            }
            // Once 2.4 s have passed the HUD returns and gameStatus goes back to running, which
            // ends this branch on the next frame.
            if (Time.time - resumeTime >= sec)
            {
                inGame.SetActive(true);
                pauseMenu.SetActive(false);
                overMenu.SetActive(false);
                resumeCountdown.SetActive(false);

                runnerController.gameStatus = GameStatus.running;
            }
        }
        else if (runnerController.gameStatus == GameStatus.over)
        {
            // This branch runs every frame while over, so the results text and panel states are
            // rewritten each frame rather than once.
            overMeterText.text = (int)runnerController.runnerMapLength + " m";
            overCoinText.text = "" + runnerController.coinCount;

            inGame.SetActive(false);
            pauseMenu.SetActive(false);
            overMenu.SetActive(true);
            resumeCountdown.SetActive(false);
        }
    }


    /// <summary>
    /// name is the string passed by the UI button; unknown names fall through to default and do
    /// nothing.
    /// </summary>
    public void onButtonClick(string name)
    {
        switch (name)
        {
            case "Pause":
                soundController.play(soundController.button);

                inGame.SetActive(false);
                pauseMenu.SetActive(true);
                overMenu.SetActive(false);
                resumeCountdown.SetActive(false);

                // Setting pause is what stops Update from refreshing the HUD, since no Update
                // branch handles that status.
                runnerController.gameStatus = GameStatus.pause;
                break;
            case "Resume":
                soundController.play(soundController.button);

                inGame.SetActive(false);
                pauseMenu.SetActive(false);
                overMenu.SetActive(false);
                resumeCountdown.SetActive(true);

                // Recorded before gameStatus changes, so the first resume frame measures from this
                // moment.
                resumeTime = Time.time;

                runnerController.gameStatus = GameStatus.resume;
                break;
            case "Restart":
                soundController.play(soundController.button);

                // GameData is reloaded before either scene load.
                GameData.reload();
                SceneManager.LoadScene(Constants.Scene_Run);
                break;
            case "Back":
                soundController.play(soundController.button);

                GameData.reload();
                SceneManager.LoadScene(Constants.Scene_Main);
                break;
            default:
                break;
        }
    }

    private void debug()
    {
        GameObject runner = runnerController.runner;
        runner.transform.position = runnerController.runnerRecoverPosition;
        runner.transform.rotation = runnerController.runnerRecoverRotation;

        if (Helper.isTurnBlock(runnerController.runnerBlock.type))
        {
            runnerController.runnerDirection = Helper.autoTurn(runnerController.runnerBlock);
            runnerController.runner.transform.position = runnerController.runnerBlock.origin;
            runner.transform.rotation = Helper.directionToRotate(runnerController.runnerDirection);

            runnerController.runnerMapLength += runnerController.runnerBlock.startLength + 2.5f;

            if (runnerController.runnerBlock.type == BlockType.T)
            {
                templeMap.chooseAfterT(Helper.autoTurnDirection, runnerController.runnerDirection);
            }
        }
        else
        {
            runnerController.runner.transform.position += Helper.directionToOffset(runnerController.runnerDirection);
            runnerController.runnerMapLength += 5;
        }

        if (runner.transform.position.y != runnerController.runnerBlock.origin.y)
        {
            runner.transform.position = new Vector3(runner.transform.position.x, runnerController.runnerBlock.origin.y, runner.transform.position.z);
        }

        runnerController.stumbleCount = 0;
        runnerController.gameStatus = GameStatus.running;

        inGame.SetActive(true);
        pauseMenu.SetActive(false);
        overMenu.SetActive(false);
        resumeCountdown.SetActive(false);
    }

}
