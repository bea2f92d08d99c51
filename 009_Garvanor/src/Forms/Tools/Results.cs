/*
 * Plain holder pairing marker detail rows with qualifier strings.
 */
using System.Collections.Generic;
using NorveRel.Marker;

namespace Garvanor.Forms.Tools
{
    internal class Results
    {
        public IList<MarkerDetailsRow> Items;
        public IList<string> Qualifiers;
    }
}
