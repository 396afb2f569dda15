/*
 * Turns player input into state on the RunnerController attached to the same object. A swipe of
 * the first touch or an arrow key press sets touchingDirection, and the accelerometer x or a held
 * Z or X key sets tilt. Update runs the touch path before the keyboard path, so a held Z or X
 * overrides the accelerometer tilt for that frame.
 */
using UnityEngine;

public class InputController : MonoBehaviour
{

    /// <summary>
    /// Set once a swipe has produced a direction, so each touch yields at most one direction until
    /// the next touch begins.
    /// </summary>
    private bool processed;
    private Vector2 start;
    private Vector2 end;
    private RunnerController runnerController;

    /// <summary>
    /// Pixel distances: a moving touch must travel 20 on either axis to count, while a released
    /// touch needs only 10.
    /// </summary>
    private static float thresholdMax = 20;
    private static float thresholdMin = 10;

    // Use this for initialization
    void Start()
    {
        processed = false;
        start = new Vector2(0, 0);
        end = new Vector2(0, 0);
        runnerController = GetComponent<RunnerController>();
    }

    // Update is called once per frame
    void Update()
    {
        mobileUpdate();
        computerUpdate();
    }

    private void mobileUpdate()
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                processed = false;
                start = Input.GetTouch(0).position;
            }

            if (Input.GetTouch(0).phase == TouchPhase.Moved && !processed)
            {
                end = Input.GetTouch(0).position;
                doTouch(thresholdMax);
            }

            if (Input.GetTouch(0).phase == TouchPhase.Ended && !processed)
            {
                end = Input.GetTouch(0).position;
                doTouch(thresholdMin);
                // processed is set even when the release was too short to count, so the touch is
                // finished either way.
                processed = true;
            }
        }
        runnerController.tilt = Input.acceleration.x;
    }

    private void doTouch(float threshHold)
    {
        Vector2 diff = end - start;
        // The larger axis decides the direction: from (100,100) to (85,130) the diff is (-15,30),
        // so the swipe reads as north; equal axes also go vertical.
        if (Mathf.Abs(end.x - start.x) >= threshHold || Mathf.Abs(end.y - start.y) >= threshHold)
        {
            if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
            {
                if (diff.x < 0)
                {
                    runnerController.touchingDirection = BlockDirection.west;
                }
                else
                {
                    runnerController.touchingDirection = BlockDirection.east;
                }
            }
            else
            {
                if (diff.y > 0)
                {
                    runnerController.touchingDirection = BlockDirection.north;
                }
                else
                {
                    runnerController.touchingDirection = BlockDirection.south;
                }
            }
            processed = true;
        }
    }

    private void computerUpdate()
    {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            runnerController.touchingDirection = BlockDirection.west;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            runnerController.touchingDirection = BlockDirection.east;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            runnerController.touchingDirection = BlockDirection.north;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            runnerController.touchingDirection = BlockDirection.south;
        }
        if (Input.GetKey(KeyCode.Z))
        {
            runnerController.tilt = -0.5f;
        }
        else if (Input.GetKey(KeyCode.X))
        {
            runnerController.tilt = 0.5f;
        }
    }
}
