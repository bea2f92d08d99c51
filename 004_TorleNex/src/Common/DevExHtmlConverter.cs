
/*
 * Returns an empty string for any input text, ignoring its content.
 */
namespace TorleNex.Common
{
    public class DevExHtmlConverter : IDevExHtmlConverter
    {
        public string ConvertHtml(string text)
        {
            return string.Empty;
        }
    }
}
