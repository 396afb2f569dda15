/*
 * Connects the game to two ad services: AdMob through the AndroidAdMobController singleton, and
 * Unity Ads through Advertisement. Awake initialises each service once and subscribes static
 * handlers that keep the AdMob load flags current. Start clears those flags, requests fresh loads
 * and starts the timed rewarded-window offer. Interstitials are throttled by one static timestamp
 * that both interstitial and rewarded shows update. Every Unity Ads outcome is logged with Unity
 * Analytics.
 */
using SA.Common.Pattern;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class Admob : MonoBehaviour
{
	// advertise id
	private const string BANNERS_AD_UNIT_ID = "" ;
	private const string INTERSTISIALS_AD_UNIT_ID = "YOUR_INTERSTITIAL_AD_UNIT_ID";
	private const string REWARDED_VIDEO_AD_UNIT_ID = "" ;
	private static readonly string unityAdIdGoogle = "YOUR_UNITY_GAME_ID";
	/// <summary>
	/// The minimum number of seconds between interstitials, compared against Time.time in
	/// showInterstisial.
	/// </summary>
	public static readonly int interstisialShowTimePeriod = 30;//seconds
	/// <summary>
	/// OnInterstisialsLoaded sets this and OnInterstisialsOpened clears it; showInterstisial uses
	/// it to choose between showing the AdMob interstitial and asking for a new load.
	/// </summary>
	private static bool interstisialLoaded = false;
	public static bool rewardVideoLoaded = false;
	/// <summary>
	/// Only OnReward sets this and Start clears it; this class never reads it.
	/// </summary>
	public static bool toReward = false;
	/// <summary>
	/// The Time.time of the last counted show. Static fields outlive a single instance, so the
	/// cooldown carries over when Start runs again.
	/// </summary>
	private static float interstisialShowTime = 0;
	public static readonly string rewardedVideoPlacementId = "rewardedVideo";
	/// <summary>
	/// The probability that rewardedVideoCoroutine offers the rewarded window.
	/// </summary>
	public static readonly float rewardedVideoRatio = 0.4f;//grow up rate
	public GameObject rewardedWindow;
	public Text rewardedText;

	void Awake ()
	{
		// The singleton and the handlers are static, so this guard keeps repeated Awake calls from
		// initialising again and from subscribing the same handlers more than once.
		if (!AndroidAdMobController.Instance.IsInited) {
			AndroidAdMobController.Instance.Init ("");
			AndroidAdMobController.Instance.SetInterstisialsUnitID (INTERSTISIALS_AD_UNIT_ID);
			AndroidAdMobController.Instance.SetRewardedVideoAdUnitID ("");
			AndroidAdMobController.Instance.AddTestDevice ("YOUR_TEST_DEVICE_ID");
			AndroidAdMobController.Instance.OnInterstitialLoaded += OnInterstisialsLoaded;
			AndroidAdMobController.Instance.OnInterstitialOpened += OnInterstisialsOpened;
			AndroidAdMobController.Instance.OnRewardedVideoLoaded += OnRewardVideoLoaded;
			AndroidAdMobController.Instance.OnRewardedVideoAdOpened += OnRewardVideoOpened;
			AndroidAdMobController.Instance.OnRewarded += OnReward;
		}
			
		if (!Advertisement.isInitialized) {
			Advertisement.Initialize (unityAdIdGoogle);
		}
	}

	void Start ()
	{
		// The flags are cleared before the load requests, so only the loaded callbacks that follow
		// can set them true again.
		interstisialLoaded = false;
		rewardVideoLoaded = false;
		toReward = false;
		AndroidAdMobController.Instance.LoadInterstitialAd ();
		AndroidAdMobController.Instance.LoadRewardedVideo ();
		// On the first Start the stored time is 0 and becomes -30, so a call at Time.time 0.5
		// gives 0.5 - (-30) = 30.5 > 30 and an interstitial may show at once instead of after 30
		// s.
		if (interstisialShowTime == 0) {
			interstisialShowTime = -interstisialShowTimePeriod;
		}
		StartCoroutine (rewardedVideoCoroutine ());
	}

	void Update ()
	{
	}

	IEnumerator rewardedVideoCoroutine ()
	{
		// The window stays hidden for 2.5 s. It then appears only if the 0.4 roll succeeds and the
		// Unity Ads placement is ready, and it hides again 8.5 s later, so it is visible from
		// about 2.5 s to 11 s.
		this.rewardedWindow.SetActive (false);
		yield return new WaitForSeconds (2.5f);
		if (UnityEngine.Random.value < rewardedVideoRatio && Advertisement.IsReady (rewardedVideoPlacementId)) {
			this.rewardedText.text = "+ run money";
			this.rewardedWindow.SetActive (true);
		}
		yield return new WaitForSeconds (8.5f);
		this.rewardedWindow.SetActive (false);
	}

	public void onClickRewarded ()
	{
		var options = new ShowOptions { resultCallback = HandleRewardedShowResult };
		// Stamping the time here means a rewarded video also starts the 30 s wait before the next
		// interstitial.
		interstisialShowTime = Time.time;
		Advertisement.Show (rewardedVideoPlacementId, options);
		this.rewardedWindow.SetActive (false);
		StartCoroutine (playRewardedMoney ());
	}

	IEnumerator playRewardedMoney ()
	{
		yield return new WaitForSeconds (0.6f);
	}

	//interstisialAd
	public static void showInterstisial ()
	{
		// Example: last show at 40 s; a call at 65 s gives 25, which does nothing, while a call at
		// 71 s gives 31 and goes ahead.
		if (Time.time - interstisialShowTime > interstisialShowTimePeriod) {
			var options = new ShowOptions { resultCallback = HandleShowResult };
			// Unity Ads is preferred. Only this branch updates interstisialShowTime; the AdMob
			// path below leaves it as it was.
			if (Advertisement.IsReady ()) {
				interstisialShowTime = Time.time;
				Advertisement.Show (options);
				Analytics.CustomEvent ("Unity Ad - load result - true", new Dictionary<string, object>
				{
					{ "Ad load result - true - level", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
				});
			} else {
				Analytics.CustomEvent ("Unity Ad - load result - false", new Dictionary<string, object>
				{
					{ "Ad load result - false - level", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
				});
				// If AdMob has no loaded interstitial, this requests one so a later call can show
				// it.
				if (interstisialLoaded) {
					AndroidAdMobController.Instance.ShowInterstitialAd ();
				} else {
					AndroidAdMobController.Instance.LoadInterstitialAd ();
				}
			}
		}
	}

	/// <summary>
	/// A variant with a 3 s gap that tries AdMob first and stamps the time before either service
	/// shows anything.
	/// </summary>
	public static void showInterstisial_Prev ()
	{
		if (Time.time - interstisialShowTime > 3) {
			interstisialShowTime = Time.time;
			if (interstisialLoaded) {
				AndroidAdMobController.Instance.ShowInterstitialAd ();
			} else {
				//background pre-load
				AndroidAdMobController.Instance.LoadInterstitialAd ();
				//unityAd
				var options = new ShowOptions { resultCallback = HandleShowResult };
				if (Advertisement.IsReady ()) {
					Advertisement.Show (options);
					Analytics.CustomEvent ("Unity Ad - load result - true", new Dictionary<string, object>
					{
						{ "Ad load result - true - level", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
					});
				} else {
					Advertisement.Show (options);
					Analytics.CustomEvent ("Unity Ad - load result - false", new Dictionary<string, object>
					{
						{ "Ad load result - false - level", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
					});
				}
			}
		}
	}
	//rewardVideo
	public static void showRewardVideo ()
	{
		// Calls AdMob directly without checking rewardVideoLoaded.
		AndroidAdMobController.Instance.ShowRewardedVideo ();
	}

	//interstisialAD listener
	static void OnInterstisialsLoaded ()
	{
		interstisialLoaded = true;
	}

	/// <summary>
	/// Clearing the flag and loading straight away keeps one interstitial requested ahead of the
	/// next show.
	/// </summary>
	static void OnInterstisialsOpened ()
	{
		interstisialLoaded = false;
		AndroidAdMobController.Instance.LoadInterstitialAd ();
	}

	static void OnRewardVideoLoaded ()
	{
		rewardVideoLoaded = true;
	}

	/// <summary>
	/// Same reload pattern as for interstitials, applied to the AdMob rewarded video.
	/// </summary>
	static void OnRewardVideoOpened ()
	{
		rewardVideoLoaded = false;
		AndroidAdMobController.Instance.LoadRewardedVideo ();
	}

	/// <summary>
	/// The item and count are ignored; only the flag is set.
	/// </summary>
	static void OnReward (string item, int count)
	{
		toReward = true;
	}

	//unityAD listener
	private void HandleRewardedShowResult (ShowResult result)
	{
		// Each outcome gets its own event name. The parameter key includes the result, and the
		// value combines the local time with SystemInfo.deviceUniqueIdentifier.
		if (result == ShowResult.Finished) {
			Analytics.CustomEvent ("Unity Ad - rewarded - show result - Finished", new Dictionary<string, object>
			{
				{ "Ad show result - "+result.ToString()+" - level ", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
			});
		} else if (result == ShowResult.Skipped) {
			Analytics.CustomEvent ("Unity Ad - rewarded - show result - Skipped", new Dictionary<string, object>
			{
				{ "Ad show result - "+result.ToString()+" - level ", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
			});
		} else {
			Analytics.CustomEvent ("Unity Ad - rewarded - show result - Failed", new Dictionary<string, object>
			{
				{ "Ad show result - "+result.ToString()+" - level ", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
			});
		}
	}

	/// <summary>
	/// Mirrors HandleRewardedShowResult without "rewarded" in the event names; it is static because
	/// the static showInterstisial passes it as the callback.
	/// </summary>
	private static void HandleShowResult (ShowResult result)
	{
		if (result == ShowResult.Finished) {
			Analytics.CustomEvent ("Unity Ad - show result - Finished", new Dictionary<string, object>
			{
				{ "Ad show result - "+result.ToString()+" - level ", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
			});
		} else if (result == ShowResult.Skipped) {
			Analytics.CustomEvent ("Unity Ad - show result - Skipped", new Dictionary<string, object>
			{
				{ "Ad show result - "+result.ToString()+" - level ", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
			});
		} else {
			Analytics.CustomEvent ("Unity Ad - show result - Failed", new Dictionary<string, object>
			{
				{ "Ad show result - "+result.ToString()+" - level ", "run - " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" - "+SystemInfo.deviceUniqueIdentifier }
			});
		}
	}
}
