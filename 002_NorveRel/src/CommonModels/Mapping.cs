/*
 * Carries data produced when map files are loaded: single mappings with a span and display track,
 * QTL map details built on ExternalMapInfo, a parse result that bundles maps with messages and a
 * completion flag, and name-to-id map assignments. The Clone methods differ in depth. Mapping and
 * ExternalQtlMapInfo copy fields shallowly, while ParsedMapFileResult clones each external map and
 * copies its message list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Db;
using Qualara.IO;
using NorveRel.QtlModels;
using NorveRel.Qualifier;
using Qualara.Common;

namespace NorveRel.CommonModels
{
    public class Mapping : ICloneable
    {
        public NumId MapId { get; set; }     
        public string MapName { get; set; }
        public double StartPos { get; set; }
        public double EndPos { get; set; }
        public string MappingName { get; set; }
        public int LineNo { get; set; }
        public string TrackName { get; set; }
        public Color? Color { get; set; }     
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class ExternalQtlMapInfo : ExternalMapInfo
    {
        //QtlModel
        public string TrackName { get; set; }
        public QtlMapModel QtlMapModel { get; set; }
        public IDictionary<NumId, StudyDetails> Studies { get; set; }
        public ICollection<OrganismConfigRow> QualifiersLinks { get; set; }

        //constructor
        public ExternalQtlMapInfo()
        {
            // Starts with an empty QtlMapModel, while the other constructor stores exactly what it
            // is given. Studies and QualifiersLinks start null here.
            QtlMapModel = new QtlMapModel();
        }

        public ExternalQtlMapInfo(string trackName, QtlMapModel qtlMapModel, IDictionary<NumId, StudyDetails> studies, ICollection<OrganismConfigRow> qualifiersLinks)
        {
            QtlMapModel = qtlMapModel;
            TrackName = trackName;
            Studies = studies;
            QualifiersLinks = qualifiersLinks;
        }

        public override object Clone()
        {
            // The copy shares the Studies and QualifiersLinks collections with the source.
            return (ExternalQtlMapInfo)MemberwiseClone();
        }
    }

    public class ParsedMapFileResult : ICloneable
    {
        #region Class properties

        public string FilePath { get; private set; }
        public IList<ExternalMapInfo> ExternalMaps { get; private set; }
        public IList<FileParseMessage> Messages { get; private set; }
        public bool IsComplete { get; private set; }
        public LoadedMatches LoadedMatches { get; private set; }
        public NumId? MapSetId { get; private set; }
        /// <summary>
        /// IsComplete defaults to false, and LoadedMatches and MapSetId default to null. Private
        /// setters keep every property fixed after construction.
        /// </summary>
        public ParsedMapFileResult(IList<ExternalMapInfo> externalMaps, IList<FileParseMessage> messages, string filePath = null, bool isComplete = false, LoadedMatches loadedMatches = null, NumId? mapSetId=null)
        {
            ExternalMaps = externalMaps;
            Messages = messages;
            FilePath = filePath;
            IsComplete = isComplete;
            LoadedMatches = loadedMatches;
            MapSetId = mapSetId;
        }

        #endregion

        public object Clone()
        {
            // A null ExternalMaps stays null, and each map is cloned through its own Clone.
            // Messages goes into a new list holding the same entries, and LoadedMatches is shared
            // by reference.
            return new ParsedMapFileResult(ExternalMaps?.Select(m => (ExternalMapInfo)m.Clone()).ToList(), Messages.ToList(), FilePath, IsComplete, LoadedMatches, MapSetId);
        }

    }

    public class LoadedMatches
    {
        public NumId MapSetId { get; set; }
        /// <summary>
        /// Pairs map names with their assigned ids as a collection of pairs, so nothing stops one
        /// name appearing twice.
        /// </summary>
        public ICollection<KeyValuePair<string, NumId>> AssignedMapsByName { get; set; }
        public LoadedMatches() { }
        public LoadedMatches(NumId mapSetId, ICollection<KeyValuePair<string,NumId>> assignedMapsByName)
        {
            MapSetId = mapSetId;
            AssignedMapsByName = assignedMapsByName;
        }
    }
}
