using System.Web.Script.Serialization;

namespace Qualara.IO.TinyJson
{
    /// <summary>
    /// Reads JSON text into an object of the given type: public fields and properties are filled
    /// from the keys of the same name.
    /// </summary>
    public static class JSONParser
    {
        public static T FromJson<T>(this string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }

    /// <summary>
    /// Writes an object's public fields and properties as JSON text.
    /// </summary>
    public static class JSONWriter
    {
        public static string ToJson(this object item)
        {
            return new JavaScriptSerializer().Serialize(item);
        }
    }
}
