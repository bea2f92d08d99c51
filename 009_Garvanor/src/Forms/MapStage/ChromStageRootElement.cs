/*
 * Declares a RootElement subclass that adds nothing beyond an empty constructor.
 */
using LandaNor.EngineLib;

namespace Garvanor.Forms.MapStage
{
	internal class ChromStageRootElement : RootElement
	{
		public ChromStageRootElement()
		{
		}
	}
}
