// Stand-in for an ad network's rewarded videos and interstitials: an ad is ready and each one completes at once.
using System;
using UnityEngine;

namespace TabTale
{
	public class LocationResult
	{
		public string location;
		public bool success;
	}

	public interface IRewardedAds
	{
		bool IsAdReady();
		void ShowRewardedAd(Action<bool> done);
	}

	public interface IInterstitials
	{
		void ShowInterstitial(string location, Action<LocationResult> done);
	}

	public class AdsService : IRewardedAds, IInterstitials
	{
		// Not the ad network's: a host may set it false (no fill).
		public bool adReady = true;

		public bool IsAdReady()
		{
			return adReady;
		}

		public void ShowRewardedAd(Action<bool> done)
		{
			Debug.Log("Ads: rewarded video " + (adReady ? "watched" : "not available"));
			done(adReady);
		}

		public void ShowInterstitial(string location, Action<LocationResult> done)
		{
			Debug.Log("Ads: interstitial at " + location + (adReady ? " shown" : " not available"));
			done(new LocationResult { location = location, success = adReady });
		}
	}
}
