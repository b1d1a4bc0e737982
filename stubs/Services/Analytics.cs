// Stand-in for the publisher's analytics service: reports and events are written to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Analytics
{
	public interface IAnalyticsService
	{
		void CustomReport(string name, string json);
		void LogEvent(string eventName, IDictionary<string, object> parameters);
	}

	public class AnalyticsService : IAnalyticsService
	{
		// Every line written, readable by a host.
		public readonly List<string> lines = new List<string>();

		public void CustomReport(string name, string json)
		{
			Write("CustomReport " + name + " " + json);
		}

		public void LogEvent(string eventName, IDictionary<string, object> parameters)
		{
			Write("LogEvent " + eventName + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
		}

		private void Write(string line)
		{
			lines.Add(line);
			Debug.Log("Analytics: " + line);
		}
	}
}
