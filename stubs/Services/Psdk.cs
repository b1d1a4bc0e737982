// Stand-in for the publisher's PSDK plugin: a manager singleton, a ready event and a consent service.
using System;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
	public interface IPsdkConsent
	{
		bool ShouldShowPrivacyPolicyOption();
		void ShowPrivacySettings();
	}

	public class PsdkConsent : IPsdkConsent
	{
		public bool ShouldShowPrivacyPolicyOption()
		{
			return false;
		}

		public void ShowPrivacySettings()
		{
			Debug.Log("PSDK: privacy settings shown");
		}
	}

	public class PsdkSingleton<T> where T : class, new()
	{
		private static T instance;

		public static T Instance
		{
			get { return instance ?? (instance = new T()); }
		}
	}

	public class PSDKMgr
	{
		private readonly PsdkConsent consent = new PsdkConsent();

		public static PSDKMgr Instance
		{
			get { return PsdkSingleton<PSDKMgr>.Instance; }
		}

		public IPsdkConsent GetConsentService()
		{
			return consent;
		}
	}

	public class PsdkEventSystem
	{
		public event Action onPsdkReady;
	}
}
