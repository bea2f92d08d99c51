/*
 * Data holders for marker search setup: dropdown choices for organisms, map types and marker
 * types, and lists of gene name and gene function qualifiers, which OrganismQualifiersInfo ties to
 * one organism by name and id.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Search
{
    public class MarkerSearchInitResult
    {
        public IList<DropdownItem> Organisms { get; set; }
        public IList<DropdownItem> MapTypes { get; set; }
        public IList<DropdownItem> MarkerTypes { get; set; }

        /// <summary>
        /// Leaves all three lists null.
        /// </summary>
        public MarkerSearchInitResult()
        {
        }

        public MarkerSearchInitResult(IList<DropdownItem> organisms, IList<DropdownItem> mapTypes,
            IList<DropdownItem> markerTypes)
        {
            Organisms = organisms;
            MapTypes = mapTypes;
            MarkerTypes = markerTypes;
        }
    }

    public class QualifiersInfo
    {
        public IList<string> GeneNameQualifiers { get; set; }
        public IList<string> GeneFunctionQualifiers { get; set; }

        public QualifiersInfo(IList<string> geneNameQualifiers, IList<string> geneFunctionQualifiers)
        {
            GeneNameQualifiers = geneNameQualifiers;
            GeneFunctionQualifiers = geneFunctionQualifiers;
        }

        /// <summary>
        /// Starts with empty lists, so callers can add qualifiers without creating the lists first.
        /// </summary>
        public QualifiersInfo()
        {
            GeneNameQualifiers = new List<string>();
            GeneFunctionQualifiers = new List<string>();
        }
    }

    public class OrganismQualifiersInfo : QualifiersInfo
    {
        /// <summary>
        /// Keys naming the two qualifier groups.
        /// </summary>
        public const string GENE_NAME = "GeneName";
        public const string GENE_FUNCTION = "GeneFunction";
        public NumId OrganismId { get; set; }
        public string OrganismName { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor, which runs the base one, so both qualifier
        /// lists start empty.
        /// </summary>
        public OrganismQualifiersInfo(string organismName, NumId organismId):this()
        {
            OrganismName = organismName;
            OrganismId = organismId;
        }

        public OrganismQualifiersInfo()
        {
        }
    }
}
