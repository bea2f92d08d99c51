/*
 * Flat hit classes shaped like Solr search results, each converted into the matching search DTO.
 * The base FillSearchHit copies the common fields and turns string ids into NumId. Each To… method
 * creates its DTO, runs a fill, sets Subject and copies the type-specific fields. The marker fill
 * is an overload taking MarkerSearchHit, not an override. It is picked whenever the argument is
 * typed as MarkerSearchHit or a subclass, which is how the QTL conversion reuses it. Position is
 * derived text built from Start, End and DistanceUnit, not a stored value.
 */
using System;
using NorveRel.Search;

namespace EvtaTo.Search.SolrSearch
{
    public class SolrSearchHit
    {
        public string OrganismName { get; set; }
        public string MapSetName { get; set; }
        public string MapName { get; set; }
        public string ChromosomeName { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public double? Start { get; set; }
        public double? End { get; set; }
        public string DistanceUnit { get; set; }
        public string MapSetId { get; set; }
        public string MapId { get; set; }
        public decimal? MapLength { get; set; }
        public double? Score { get; set; }
        //markers
        public string TrackId { get; set; }

        /// <summary>
        /// Null or empty strings give null. Any other string goes to the NumId constructor, and how
        /// that treats text that isn't an id is decided there.
        /// </summary>
        protected Qualara.Db.NumId? stringToNumIdNullable(string value)
        {
            if (String.IsNullOrEmpty(value)) return null;
            return new Qualara.Db.NumId(value);
        }

        protected virtual void FillSearchHit(SearchHit searchHit)
        {
            searchHit.ChromosomeName = ChromosomeName;
            searchHit.Name = Name;
            searchHit.DistanceUnit = DistanceUnit;
            searchHit.End = End;
            // Unlike MapId and MapSetId, Id is not routed through the nullable helper, so an empty
            // Id reaches the NumId constructor directly.
            searchHit.Id = new Qualara.Db.NumId(Id);
            searchHit.MapId = stringToNumIdNullable(MapId);
            searchHit.MapLength = MapLength;
            searchHit.MapName = MapName;
            searchHit.MapSetId = stringToNumIdNullable(MapSetId);
            searchHit.MapSetName = MapSetName;
            searchHit.OrganismName = OrganismName;
            searchHit.Score = Score;
            searchHit.Start = Start;
        }
    }

    public class SolrAnnotSearchHit : SolrSearchHit
    {
        public string Method { get; set; }
        public string QualifierName { get; set; }
        public string QualifierValue { get; set; }

        public AnnotSearchHit ToAnnotSearchHit()
        {
            var result = new AnnotSearchHit();
            FillSearchHit(result);
            result.Subject = SearchSubject.ANNOT;
            // TrackId is not part of the base fill. The annotation and marker conversions each
            // copy it themselves.
            result.TrackId = stringToNumIdNullable(TrackId);
            result.Method = Method;
            result.QualifierName = QualifierName;
            result.QualifierValue = QualifierValue;
            return result;
        }
    }

    public class SolrMapSetSearchHit : SolrSearchHit
    {
        public int MapsCount { get; set; }
        public string MapSetAccession { get; set; }

        public MapSetSearchHit ToMapSetSearchHit()
        {
            var result = new MapSetSearchHit();
            FillSearchHit(result);
            result.Subject = SearchSubject.MAPSET;
            // MapsCount and MapSetAccession exist only on map set hits and are copied after the
            // common fill.
            result.MapsCount = MapsCount;
            result.MapSetAccession = MapSetAccession;
            return result;
        }
    }

    public class SolrMapSearchHit : SolrSearchHit
    {
        public NorveRel.CommonModels.Maps.MapType MapType { get; set; }

        public MapSearchHit ToMapSearchHit()
        {
            var result = new MapSearchHit();
            FillSearchHit(result);
            result.Subject = SearchSubject.MAP;
            return result;
        }
    }

    public class SolrTrackSearchHit : SolrMapSearchHit
    {
        public string TrackName { get; set; }
        public string TrackType { get; set; }

        public TrackSearchHit ToTrackSearchHit()
        {
            var result = new TrackSearchHit();
            // The track conversion runs only the common fill, plus Subject, TrackType and
            // TrackName.
            FillSearchHit(result);
            result.Subject = SearchSubject.TRACK;
            result.TrackType = TrackType;
            result.TrackName = TrackName;
            return result;
        }
    }

    public class SolrMarkerSearchHit : SolrSearchHit
    {
        public string Type { get; set; }
        public string Position { get; set; }
        public string TrackName { get; set; }
        public string TrackType { get; set; }
        public string MappingId { get; set; }

        /// <summary>
        /// Because the parameter type is MarkerSearchHit, overload resolution in ToMarkerSearchHit
        /// and ToQtlSearchHit picks this method, and base.FillSearchHit runs the common copy first.
        /// </summary>
        protected void FillSearchHit(MarkerSearchHit searchHit)
        {
            base.FillSearchHit(searchHit);
            searchHit.Subject = SearchSubject.MARKER;
            searchHit.Type = Type;
            // Position is built only when Start has a value. A hit with Start null gets a null
            // Position even if End is set, while End may be null when Start is present.
            searchHit.Position = Start != null
                ? NorveRel.CommonModels.ModelUtils.GetLocationText(Start.Value, End, DistanceUnit)
                : null;
            searchHit.TrackId = stringToNumIdNullable(TrackId);
            searchHit.TrackName = TrackName;
            searchHit.MappingId = stringToNumIdNullable(MappingId);
        }

        public MarkerSearchHit ToMarkerSearchHit()
        {
            var result = new MarkerSearchHit();
            FillSearchHit(result);
            result.Subject = SearchSubject.MARKER;
            return result;
        }
    }

    public class SolrQtlSearchHit : SolrMarkerSearchHit
    {
        public string TraitName { get; set; }
        public string StudyName { get; set; }
        public string Description { get; set; }

        public QtlSearchHit ToQtlSearchHit()
        {
            var result = new QtlSearchHit();
            // Runs the marker fill, which sets Subject to Marker; it is then set to the QTL subject.
            FillSearchHit(result);
            result.Subject = SearchSubject.QTL;
            result.TraitName = TraitName;
            result.StudyName = StudyName;
            result.Description = Description;
            return result;
        }
    }
}
