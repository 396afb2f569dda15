/*
 * reload resets static counters shared across runs, so each new run starts its indices afresh.
 */
using UnityEngine;

public class GameData : MonoBehaviour
{
	void Start ()
	{
		
	}

	void Update ()
	{
		
	}

	public static void reload ()
	{
		Block.currentIndex = 0;
		CoinController.coinTotal = 0;
		RunnerController.lastTurnBlockIndex = -1;
	}
}
