/*
 * Adds one message string, used by the CreateMessageBalloon factories.
 */
namespace LandaNor.Balloon
{
	public class MessageBalloonDto : BalloonDto
	{
		public string Message { get; set; }
	}
}
