/*
 * Gives the base loader fixed, ordered native library lists, one for 64-bit systems and one for
 * 32-bit.
 */
using Qualara.Collections.Generic;

namespace Qualara.Common
{
	public class OracleDllLoader : DllLoader
	{
		public OracleDllLoader() : base()
		{
			this.AddDlls64("oranls11.dll", "oci.dll", "orannzsbb11.dll", "oraociicus11.dll");
			this.AddDlls32("msvcr71.dll", "oci.dll", "ociw32.dll", "orannzsbb11.dll", "oraocci11.dll", "oraociicus11.dll");
		}
	}
}
