/*
 * LineNumber counts lines returned by ReadLine: the 1-based number of the last line read, or zero
 * before any.
 */
using System.IO;

namespace Qualara.Common
{
	public class QualaraStreamReader : StreamReader
	{
		public long LineNumber { get; private set; }

		public QualaraStreamReader(Stream stream) : base(stream)
		{
			LineNumber = 0;
		}

		public override string ReadLine()
		{
			var line = base.ReadLine();
			if (line != null) LineNumber++;
			return line;
		}
	}
}
