/*
 * Contract for a single string-in, string-out conversion of HTML text.
 */
namespace TorleNex.Common
{
    public interface IDevExHtmlConverter
    {
        string ConvertHtml(string text);
    }
}
