/*
 * Read-only view of one gene, holding its name, slim coordinates and qualifiers copied into a new
 * dictionary. Qualifiers stays null when none are given, and a repeated key makes Dictionary.Add
 * throw ArgumentException.
 */
using System.Collections.Generic;

namespace EvvoLia.Slim
{
    public class GeneSlim
    {
        public string Name { get; }

        public GeneCoordsSlim Coords { get; }

        public IReadOnlyDictionary<string, string> Qualifiers { get; }

        public GeneSlim(GeneCoordsSlim coords, IEnumerable<KeyValuePair<string, string>> qualifiers = null, string name = null)
        {
            this.Coords = coords;
            this.Name = name;
            if (qualifiers != null)
            {
                var dict = new Dictionary<string, string>();
                foreach (var q in qualifiers)
                {
                    dict.Add(q.Key, q.Value);
                }
                this.Qualifiers = dict;
            }
        }
    }
}
