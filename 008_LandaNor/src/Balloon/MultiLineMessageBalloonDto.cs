/*
 * Carries a list of message lines; CreateMultiLineMessageBalloon turns it into a MultiLineBalloon.
 */
using System.Collections.Generic;
using LandaNor.EngineLib;

namespace LandaNor.Balloon
{
	public class MultiLineMessageBalloonDto : BalloonDto
	{
		public IList<BalloonMessage> Messages { get; set; }
	}
}
