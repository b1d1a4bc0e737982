/*
 * Signal whose payload is a list of level segment records.
 */
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace TabTale
{
	public class ReportSegmentsSignal : Signal<List<LevelSegment>>
	{
	}
}
