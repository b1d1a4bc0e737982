/*
 * Serialises an injected list of per-level segment records to JSON with LitJson. It then sends the
 * result to the analytics service as a custom report under the "analytics/segmentReport" key.
 */
using System.Collections.Generic;
using LitJson;
using TabTale.Analytics;

namespace TabTale
{
	public class LevelSegment
	{
		public string segmentId;

		public int level;

		public int numberOfSpawns;

		public int numberOfDeaths;

		/// <summary>
		/// Every record defaults to "Android", and the constructor doesn't set it.
		/// </summary>
		public string platform = "Android";

		public LevelSegment(string segmentId, int level, int numberOfSpawns, int numberOfDeaths)
		{
			this.segmentId = segmentId;
			this.level = level;
			this.numberOfSpawns = numberOfSpawns;
			this.numberOfDeaths = numberOfDeaths;
		}
	}
	public class ReportSegmentsCommand : GameCommand
	{
		[Inject]
		public IAnalyticsService analyticsService
		{
			get;
			set;
		}

		[Inject]
		public List<LevelSegment> segmentReport
		{
			get;
			set;
		}

		public override void Execute()
		{
			logger.Log(Tag, "Execute");
			// LitJson maps the public fields of each LevelSegment, so the report is a JSON array
			// of objects.
			string customJson = JsonMapper.ToJson(segmentReport);
			analyticsService.CustomReport("analytics/segmentReport", customJson);
		}
	}
}
