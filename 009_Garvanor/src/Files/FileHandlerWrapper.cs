/*
 * Pairs a file importer with a flag recording whether its records have been loaded; the flag
 * starts false.
 */
using Qualara.Common;
using Qualara.GUI;
using NorveRel.Files;

namespace Garvanor.Files
{
	/// <summary>
	/// A wrapper around file importers.
	/// </summary>
	class FileHandlerWrapper
	{
		public bool RecordsLoaded;

		public readonly IExternalFileImporter Importer;

		public FileHandlerWrapper(IExternalFileImporter importer)
		{
			Importer = importer;
			RecordsLoaded = false;
		}
	}
}
