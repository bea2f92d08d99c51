/*
 * Holds reflection data for one track type: its model and track classes, a constructor for each,
 * and its supported display modes, with a separate list for horizontal layout. The setters are
 * internal, so only this assembly fills them.
 */
using System;
using System.Reflection;

using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Elements
{
	/// <summary>
	/// Track instance/subclass storage via reflection.
	/// </summary>
	internal class TrackTypeInfo
	{
		public Type TrackModelSubclass { get; internal set; }

		public Type TrackSubclass { get; internal set; }

		public TrackType TrackType { get; internal set; }

		public ConstructorInfo TrackModelCtor { get; internal set; }

		public ConstructorInfo TrackCtor { get; internal set; }

		public DisplayMode[] SupportedDisplayModes { get; internal set; }

		public DisplayMode[] SupportedDisplayModesHorizontal { get; internal set; }
	}
}
