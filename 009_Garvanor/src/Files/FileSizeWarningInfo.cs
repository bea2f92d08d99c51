namespace Garvanor.Files
{
	public struct FileSizeWarningInfo
	{
		public long CompressedFileSizeWarningLimit;
		public long UncompressedFileSizeWarningLimit;

		public FileSizeWarningInfo(long uncompressedFileSizeWarningLimit, float compressionRatio = 0.1f)
		{
			UncompressedFileSizeWarningLimit = uncompressedFileSizeWarningLimit;
			// Dividing by the ratio makes the compressed limit larger, e.g. 100 MB at 0.1 gives
			// 1000 MB; a ratio of zero gives an undefined result.
			CompressedFileSizeWarningLimit = (long)(uncompressedFileSizeWarningLimit / compressionRatio);
		}

		public FileSizeWarningInfo(long uncompressedFileSizeWarningLimit, long compressedFileSizeWarningLimit)
		{
			UncompressedFileSizeWarningLimit = uncompressedFileSizeWarningLimit;
			CompressedFileSizeWarningLimit = compressedFileSizeWarningLimit;
		}
	}
}
