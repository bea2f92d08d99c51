using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Search
{
    /// <summary>
    ///  Base search query
    /// </summary>
    public class SearchQuery
    {
        /// <summary>
        /// Search subject e.g. markers or maps
        /// </summary>
        public SearchSubject Subject { get; set; }

        /// <summary>
        /// What we are searching for e.g. by keyword or by ID
        /// </summary>
        public SearchTopic Topic { get; set; }

        /// <summary>
        /// The keywords to search for
        /// </summary>
        public string Keywords { get; set; }

        /// <summary>
        /// The keywords to search for
        /// </summary>
        public string[] KeywordsArray { get; set; }

        /// <summary>
        /// Filter by organism ID (must match MapSetId)
        /// </summary>
        public NumId? OrganismId { get; set; }

        /// <summary>
        /// Filter by organism name (must match MapSetName)
        /// </summary>
        public string OrganismName { get; set; }

        /// <summary>
        /// If query was validated
        /// </summary>
        public bool? IsValid { get; set; }

        /// <summary>
        /// The range, assuming chromosome, start, clamp, end are set
        /// </summary>
        public IntervalD ZoomRange { get; set; }

        /// <summary>
        /// Map set name
        /// </summary>
        public string MapSetName { get; set; }

        /// <summary>
        /// Map set accession
        /// </summary>
        public string MapSetAccession { get; set; }

        public IList<string> MapTypes { get; set; }

        public bool SearchDescriptions { get; set; }
        public IList<string> TrackTypes { get; set; }

        /// <summary>
        /// Map set ID Set MapSetIds (first), may only be one right now
        /// </summary>
        public NumId? MapSetId
        {
            // Returns the first entry of MapSetIds, or null when the list is null or empty.
            get => MapSetIds != null && MapSetIds.Count > 0 ? MapSetIds[0] : null;
            set
            {
                // Assigning a value appends to MapSetIds rather than replacing it, so repeated
                // sets build a list; assigning null clears the whole list.
                if (value.HasValue)
                {
                    if (MapSetIds == null)
                    {
                        MapSetIds = new List<NumId>();
                    }
                    else if (MapSetIds.Contains(value.Value))
                    {
                        // A duplicate ID is ignored so the list holds each map set only once.
                        return;
                    }
                    else if (MapSetIds.Count > 0 && !MapSetIds[0].IsValid)
                    {
                        // An invalid first entry is replaced so the getter returns the new ID.
                        MapSetIds[0] = value.Value;
                        return;
                    }

                    MapSetIds.Add(value.Value);
                }
                else
                {
                    MapSetIds = null;
                }
            }
        }

        /// <summary>
        /// List of map set IDs
        /// </summary>
        public IList<NumId> MapSetIds { get; set; }


        /// <summary>
        /// Map name
        /// </summary>
        public string MapName { get; set; }

        /// <summary>
        /// Why query is invalid
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// If IDs are specified in Keywords, then they are IDs
        /// </summary>
        public bool IdThenKeywords { get; set; }

        /// <summary>
        /// Records why the query failed and marks it checked and invalid; IsValid stays null until
        /// some validation runs.
        /// </summary>
        public void SetInvalid(string message)
        {
            Message = message;
            IsValid = false;
        }

        /// <summary>
        /// List of IDs (optional)
        /// </summary>
        public IList<NumId> Ids { get; set; }

        /// <summary>
        /// True when any one of ID, name or accession is present; an ID only counts when its own
        /// IsValid holds.
        /// </summary>
        public bool HasMapSetIdOrNameOrAccession()
        {
            return MapSetId is {IsValid: true} || !string.IsNullOrEmpty(MapSetName) ||
                   !string.IsNullOrEmpty(MapSetAccession);
        }

        public bool HasOrganismIdOrName()
        {
            return OrganismId is {IsValid: true} || !string.IsNullOrEmpty(OrganismName);
        }

        public override string ToString()
        {
            // Display falls back from the raw Keywords text to the split array, then to the IDs,
            // and finally to an empty string.
            var value = !string.IsNullOrEmpty(Keywords)
                ? Keywords
                : KeywordsArray != null
                    ? QualaraUtil.JoinString(KeywordsArray, ", ")
                    : Ids != null ? QualaraUtil.JoinString(Ids, ", ") : "";
            return string.Format("{0}.{1}: \"{2}\"", Subject, Topic, value);
        }
    }
}
