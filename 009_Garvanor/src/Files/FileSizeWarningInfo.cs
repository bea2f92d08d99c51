namespace Garvanor.Files
{
	public struct FileSizeWarningInfo
	{
		public long CompressedFileSizeWarningLimit;
		public long UncompressedFileSizeWarningLimit;

		public FileSizeWarningInfo(long uncompressedFileSizeWarningLimit, float compressionRatio = 0.1f)
		{
			UncompressedFileSizeWarningLimit = uncompressedFileSizeWarningLimit;
			// Multiplying by the ratio makes the compressed limit smaller, e.g. 100 MB at 0.1 gives
			// 10 MB; a ratio of zero gives a limit of zero.
			CompressedFileSizeWarningLimit = (long)(uncompressedFileSizeWarningLimit * compressionRatio);
		}

		public FileSizeWarningInfo(long uncompressedFileSizeWarningLimit, long compressedFileSizeWarningLimit)
		{
			UncompressedFileSizeWarningLimit = uncompressedFileSizeWarningLimit;
			CompressedFileSizeWarningLimit = compressedFileSizeWarningLimit;
		}
	}
}
