/*
 * Wraps IFileSystem.OpenStream with fixed modes for reading, writing and creating, and rewrites
 * path separators. OpenWrite uses OpenOrCreate, which keeps existing content, so callers must
 * truncate the stream themselves. OpenCreate deletes the file first, so writing starts from an
 * empty file.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace NorveRel.Files
{
	public static class FileSystemExtensions
	{
		private static readonly Regex RX_SEPARATOR = new Regex(@"[\\/]", RegexOptions.Compiled | RegexOptions.Multiline);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Stream OpenRead(this IFileSystem fileSystem, string path, FileShare fileShare = FileShare.Read)
		{
			return fileSystem.OpenStream(path, FileMode.Open, FileAccess.Read, fileShare);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Stream OpenWrite(this IFileSystem fileSystem, string path, FileShare fileShare = FileShare.None)
		{
			return fileSystem.OpenStream(path, FileMode.OpenOrCreate, FileAccess.Write, fileShare);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Stream OpenCreate(this IFileSystem fileSystem, string path, FileShare fileShare = FileShare.None)
		{
			fileSystem.DeleteFile(path, true);
			return fileSystem.OpenStream(path, FileMode.OpenOrCreate, FileAccess.Write, fileShare);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string NormalizePath(this IFileSystem fileSystem, string path, char directorySeparator)
		{
			// Each / or \ becomes directorySeparator; for example, "a\b/c" with '/' gives "a/b/c".
			return RX_SEPARATOR.Replace(path, directorySeparator.ToString());
		}
	}
}
