/*
 * Holds shared string literals: the runner tag, turn-side names, string booleans, scene names and
 * PlayerPrefs keys.
 */
using UnityEngine;

public class Constants
{
	public static readonly string Runner_tag = "runner";
	public static readonly string LEFT = "left";
	public static readonly string RIGHT = "right";
	/// <summary>
	/// These let values be compared and stored as text.
	/// </summary>
	public static readonly string True = "true";
	public static readonly string False = "false";
	public static readonly string Scene_Run = "Run";
	public static readonly string Scene_Main = "Main";
	/// <summary>
	/// The saved-data keys; renaming one leaves values saved under the old name unread.
	/// </summary>
	public static readonly string Key_soundEnabled = "soundEnabled";
	public static readonly string Key_coinCount = "coinCount";
	public static readonly string Key_statsLongestRun = "longestRun";
	public static readonly string Key_statsMostCoins = "mostCoins";
	public static readonly string Key_statsTotalDistance = "totalDistance";
	public static readonly string Key_statsTotalGames = "totalGames";
	public static readonly string Key_statsTotalCoins = "totalCoins";
	public static readonly string Key_runnerIndex = "runnerIndex";
	public static readonly string Key_runnerHas = "runnerHas";
}
