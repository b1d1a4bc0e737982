// Stand-in for an ad network's rewarded videos and interstitials: an ad is ready and each one completes on the next frame.
using System;
using UnityEngine;

namespace TabTale
{
	public class LocationResult
	{
	}

	public interface IRewardedAds
	{
		bool IsAdReady();
	}

	public class AdsService : IRewardedAds
	{
		// Not the ad network's: a host may set it false (no fill).
		public bool adReady = true;

		public bool IsAdReady()
		{
			return adReady;
		}

		public void ShowRewardedAd(Action<bool> done)
		{
			// As a real ad plays, the result comes after the call returns: callers add their listeners after asking.
			bool watched = adReady;
			Debug.Log("Ads: rewarded video " + (watched ? "watched" : "not available"));
			Engine.NextFrame(() => done(watched));
		}

		public void ShowInterstitial(string location, Action<LocationResult> done)
		{
			LocationResult result = new LocationResult();
			Debug.Log("Ads: interstitial at " + location + (adReady ? " shown" : " not available"));
			Engine.NextFrame(() => done(result));
		}
	}
}
