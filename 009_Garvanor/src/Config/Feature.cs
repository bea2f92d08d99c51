/*
 * Holds a named, labelled feature switch that starts enabled. For Name "Export" with Enabled
 * false, ToString gives "Export:Disabled".
 */
namespace Garvanor.Config
{
    public class Feature
    {
        public string      Name    { get; set; }
        public string      Label   { get; set; }
        public bool        Enabled { get; set; }

        public Feature()
        {
            Enabled = true;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Name, Enabled ? "Enabled" : "Disabled");
        }
    }
}
