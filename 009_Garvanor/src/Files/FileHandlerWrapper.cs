using Qualara.Common;
using Qualara.Common.Config;
using Qualara.GUI;
using Crs.Settings;
using NorveRel.Files;
using EvtaTo.DataTypes;
using EvtaTo.Lists;

namespace Garvanor.Files
{
	/// <summary>
	/// A wrapper around file importers.
	/// </summary>
	class FileHandlerWrapper
	{
		/// <summary>
		/// Starts false for a new importer; marks whether its records have been loaded.
		/// </summary>
		public bool RecordsLoaded;

		public readonly IExternalFileImporter Importer;

		public FileHandlerWrapper(IExternalFileImporter importer)
		{
			Importer = importer;
			RecordsLoaded = false;
		}
	}
}
