/*
 * Finds, by reflection, the subclasses of TBase in the configured assemblies that carry a
 * TrackTypeAttribute, builds a track-type-to-type dictionary once, and then creates a new exporter
 * on every GetExporter call. Each new exporter receives the factory's database factory, and
 * AnnotRowExporter instances also receive the stores, search manager and session logger. The
 * properties must be set before the first GetExporter call, because the dictionary is built from
 * AssembliesToLookIn and ErrorLogger at that moment and never rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Qualara.Common;
using Qualara.Db.Factory;
using Qualara.IO;
using static NorveRel.CommonModels.Maps;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.Tracks;
using NorveRel.DataStore;
using NorveRel.Search;

namespace NorveRel.Export {
    public class ReflectionRowExporterFactory<TBase> : IRowExporterFactory where TBase : IRowExporter {
        public readonly Object SyncRoot = new Object();

        public ReflectionRowExporterFactory() {
        }

        public IQualaraDbFactory QualaraDbFactory { get; set; }
        public SequenceStore SequenceStore { get; set; }
        public PropertyStore PropertyStore { get; set; }
        public ISessionLogger SessionLogger { get; set; }
        public SearchManager SearchManager { get; set; }
        public IList<Assembly> AssembliesToLookIn { get; set; }
        public IErrorLogger ErrorLogger { get; set; }

        /// <summary>
        /// Stays null until the first GetExporter call, which builds it under SyncRoot.
        /// </summary>
        private IDictionary<TrackType, Type> trackTypeExporterDictionary;

        public IRowExporter GetExporter(TrackType trackType) {
            Type rowExporterType;

            // Once the dictionary exists, the lock is skipped. An unmapped track type returns
            // null.
            if (trackTypeExporterDictionary != null) {
                if (!trackTypeExporterDictionary.TryGetValue(trackType, out rowExporterType)) {
                    return null;
                }
                // Only a public parameterless constructor is found; without one, tmp is null,
                // wiring is skipped and null is returned.
                IRowExporter tmp = rowExporterType.GetConstructor(Type.EmptyTypes)?.Invoke(new object[] { }) as IRowExporter;
                WireRowExporter(tmp);
                return tmp;
            } else {
                lock (SyncRoot) {
                    // Checked again inside the lock so that threads racing past the first test
                    // build the dictionary only once.
                    if (trackTypeExporterDictionary == null) {
                        trackTypeExporterDictionary = CreateDictionary();
                    }
                }

                if (!trackTypeExporterDictionary.TryGetValue(trackType, out rowExporterType)) {
                    return null;
                }
                IRowExporter tmp = rowExporterType.GetConstructor(Type.EmptyTypes)?.Invoke(new object[] { }) as IRowExporter;
                WireRowExporter(tmp);
                return tmp;
            }
        }

        private void WireRowExporter(IRowExporter rowExporter) {
            if (rowExporter == null) return;

            rowExporter.QualaraDbFactory = QualaraDbFactory;
            // Only AnnotRowExporter instances receive these four dependencies; other exporters get
            // only QualaraDbFactory.
            if(rowExporter is AnnotRowExporter tmp) {
                tmp.SequenceStore = SequenceStore;
                tmp.PropertyStore = PropertyStore;
                tmp.SearchManager = SearchManager;
                tmp.SessionLogger = SessionLogger;
            }
        }

        private IDictionary<TrackType, Type> CreateDictionary() {
            if (AssembliesToLookIn == null) throw new InvalidOperationException("No assemblies to look in specified.");

            Dictionary<TrackType, Type> dict = new Dictionary<TrackType, Type>();

            var allSubClasses = ReflectionUtils.GetAllSubclasses(typeof(TBase), false, ErrorLogger, AssembliesToLookIn.ToArray());
            foreach (Type subClass in allSubClasses) {
                var attribute = ReflectionUtils.GetFirstAttribute<TrackTypeAttribute>(subClass);
                if (attribute != null) {
                    foreach (TrackType trackType in attribute.TrackTypes) {
                        // One exporter type may list several track types, but a track type claimed
                        // by two types aborts the whole build with ExportException.
                        if (dict.ContainsKey(trackType)) {
                            throw new ExportException(String.Format("Track types can be handled by at most 1 row exporter type. " +
                                                                    "Track type '{0}' is tagged to be handled by multiple row exporter types.", trackType));
                        } else {
                            dict.Add(trackType, subClass);
                        }
                    }
                }
            }
            return dict;
        }
    }
}
