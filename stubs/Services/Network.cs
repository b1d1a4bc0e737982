// Stand-in for the publisher's server time, network check and remote image services: local clock, connected, WWW per URL.
using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;
using UnityEngine;

namespace TabTale
{
	public class ServerTime
	{
		public DateTime GetLocalTime()
		{
			return DateTime.Now;
		}
	}

	public class NetworkCheck
	{
		private bool connected = true;

		public Signal<bool> networkConnectionChangedSignal { get; } = new Signal<bool>();

		public bool HasInternetConnection()
		{
			return connected;
		}

		// Not the publisher's: a host may go offline/online; a change is dispatched.
		public void SetConnected(bool value)
		{
			if (value != connected)
			{
				connected = value;
				Debug.Log("NetworkCheck: connected " + value);
				networkConnectionChangedSignal.Dispatch(value);
			}
		}
	}

	public class RemoteImageService
	{
		private readonly Dictionary<string, WWW> cache = new Dictionary<string, WWW>();

		// One download per URL.
		public WWW getCachedWWW(string url)
		{
			url = url ?? "";
			WWW www;
			if (!cache.TryGetValue(url, out www))
			{
				www = new WWW(url);
				cache[url] = www;
			}
			return www;
		}
	}
}
