/*
 * Pairs a browser line with a map region, and ToString yields an empty string.
 */
using System.Text;

namespace Qualara.BrowserExtensibleData
{
    public class BrowserInfo
    {
        public MapRegion MapRegion { get; set; }

        public override string ToString()
        {
            return new StringBuilder("").ToString();
        }
    }
}
