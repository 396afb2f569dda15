// Stand-in for the ad and analytics plug-ins the scripts call: Unity Ads (UnityEngine.Advertisements), Unity Analytics
// (UnityEngine.Analytics) and the Android AdMob plug-in (AndroidAdMobController on SA.Common.Pattern.Singleton<T>).
// No ad network is reached here: Unity Ads is never ready and its Show fails; AdMob's loads and shows raise nothing,
// and its events are raised only by a test's own call (the raise... methods).
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }

		public static void Initialize (string gameId)
		{
			isInitialized = true;
		}

		public static bool IsReady () => false;

		public static bool IsReady (string placementId) => false;

		public static void Show (ShowOptions showOptions)
		{
			showOptions.resultCallback?.Invoke (ShowResult.Failed);
		}

		public static void Show (string placementId, ShowOptions showOptions)
		{
			Show (showOptions);
		}
	}
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent (string customEventName, IDictionary<string, object> eventData)
		{
		}
	}
}

namespace SA.Common.Pattern
{
	public abstract class Singleton<T> where T : new()
	{
		static T instance;

		public static T Instance => instance ??= new T ();
	}
}

public class AndroidAdMobController : SA.Common.Pattern.Singleton<AndroidAdMobController>
{
	public event Action OnInterstitialLoaded;
	public event Action OnInterstitialOpened;
	public event Action OnRewardedVideoLoaded;
	public event Action OnRewardedVideoAdOpened;
	public event Action<string, int> OnRewarded;

	public bool IsInited { get; private set; }

	public void Init (string adUnitId)
	{
		IsInited = true;
	}

	public void SetInterstisialsUnitID (string adUnitId)
	{
	}

	public void SetRewardedVideoAdUnitID (string adUnitId)
	{
	}

	public void AddTestDevice (string deviceId)
	{
	}

	public void LoadInterstitialAd ()
	{
	}

	public void ShowInterstitialAd ()
	{
	}

	public void LoadRewardedVideo ()
	{
	}

	public void ShowRewardedVideo ()
	{
	}

	// a test's own calls: what the ad network would raise
	public void raiseRewardedVideoLoaded () => OnRewardedVideoLoaded?.Invoke ();

	public void raiseRewarded (string item, int count) => OnRewarded?.Invoke (item, count);
}
