/*
 * Caches QTL data on top of CacheBackedStore: each getter calls LoadIfNeeded with a key, a loader
 * that asks QtlDao, and an indexing callback. Data that does not depend on a map set uses plain
 * string keys and is indexed with IndexMisc or IndexTraitData. Data tied to a map set uses struct
 * keys and is indexed with IndexByMapSet under that key's MapSetId. The struct keys build Equals,
 * GetHashCode and ToKeyString from the QTL or study id alone, so MapSetId takes no part in key
 * identity. Each loader passes the method's own mapSetId argument on to the DAO.
 */
using Qualara.Db;
using NorveRel.Qualifier;
using NorveRel.Common;
using Qualara.DataStore;
using NorveRel.DataStore;
using NorveRel.QtlModels;
using NorveRel.TO;
using System;
using System.Collections.Generic;

namespace NorveRel.Qtl
{
    public class QtlStore : CacheBackedStore
    {
        /// <summary>
        /// Must be assigned before any getter is called, because the loader lambdas dereference it.
        /// </summary>
        public IQtlDao QtlDao { get; set; }
        /// <summary>
        /// Fixed cache keys. GetQtlValuesByStudy uses the raw qualifier name as its key, so these
        /// strings share a key space with qualifier names.
        /// </summary>
        private readonly string QTL_TAB_KEY = "iqtd";
        private readonly string TRAIT_MODEL_KEY = "qtom";
        public QtlTabDataModel GetInitialQtlTabData()
        {
            // Loaded from the DAO on the first call and afterwards served from the cache under the
            // fixed key.
            return LoadIfNeeded(QTL_TAB_KEY, k => QtlDao.GetInitialQtlTabData(), (k, v) => IndexMisc(k, v));
        }

        public IDictionary<NumId, ICollection<string>> GetQtlValuesByStudy(string qualName)
        {
            // The qualifier name itself is the cache key, so each qualifier's values are loaded
            // once.
            return LoadIfNeeded(qualName, k => QtlDao.GetQtlValuesByStudy(qualName), (k, v) => IndexMisc(k, v));
        }

        /// <summary>
        ///     Get study id. In case study id will be already in CASH this id will be used
        /// </summary>
        /// <param name="qtlId"></param>
        /// <param name="mapSetId"></param>
        /// <returns></returns>
        public NumId GetStudyId(NumId qtlId, NumId? mapSetId)
        {
            // An invalid id returns INVALID_ID at once, without touching the cache or the DAO.
            if (!qtlId.IsValid)
            {
                return NumId.INVALID_ID;
            }

            // The cached study id is indexed under the requested map set, although the key matches
            // on the QTL id alone.
            return LoadIfNeeded(new QtlStudyIdKey(qtlId, mapSetId), k => QtlDao.GetQtlStudyId(k.QtlId, mapSetId), (k, v) => IndexByMapSet(k.MapSetId, k, v));
        }

        public IList<QualifierContent> GetStudyQualifiers(NumId studyId, NumId? mapSetId)
        {
            var key = new StudyQualifierKey(studyId, mapSetId);
            // The key string is "Sq" followed by the study id, and the entry is indexed under the
            // given map set.
            return LoadIfNeeded(key, k => QtlDao.GetStudyQualifiers(k.StudyId, mapSetId), (k, v) => IndexByMapSet(k.MapSetId, k, v));
        }

        /// <summary>
        /// Get QTL qualifiers from database if store doesn't have them otherwise return from cache
        /// </summary>
        /// <param name="qtlId"></param>
        /// <param name="mapSetId"></param>
        /// <returns></returns>
        public IList<QualifierContent> GetQtlQualifiers(NumId qtlId, NumId? mapSetId)
        {
            // Qualifiers are fetched for the given map set and indexed under it through
            // IndexByMapSet.
            return LoadIfNeeded(new QtlKey(qtlId, mapSetId), k => QtlDao.GetQtlQualifiers(k.QtlId, mapSetId), (k, v) => IndexByMapSet(k.MapSetId, k, v));
        }

        /// <summary>
        /// The data here depends on map-features or map-sets so we need to index it using map-set id
        /// </summary>
        /// <param name="qtlId"></param>
        /// <param name="mapSetId"></param>
        /// <returns></returns>
        public QtlLocationInfo GetQtlLocationDetails(NumId qtlId, NumId? mapSetId)
        {
            // The key string is "qld" followed by the QTL id.
            return LoadIfNeeded(new QtlLocationKey(qtlId, mapSetId), k => QtlDao.GetQtlLocationDetails(k.QtlId, mapSetId), (k, v) => IndexByMapSet(k.MapSetId, k, v));
        }

        public ITraitOntologyModel GetTraitOntologyModel()
        {
            // A single trait ontology model is cached under one fixed key and indexed through
            // IndexTraitData rather than IndexMisc.
            return LoadIfNeeded(TRAIT_MODEL_KEY, k => QtlDao.GetTraitOntologyModel(), (k, v) => IndexTraitData(k, v));
        }


        /// <summary>
        ///     Cached key struct getting study qualifiers from data model
        /// </summary>
        private struct StudyQualifierKey : IItemKey, IEquatable<StudyQualifierKey>
        {
            public readonly NumId StudyId;
            public readonly NumId? MapSetId;

            public StudyQualifierKey(NumId studyId, NumId? mapSetId = null)
            {
                StudyId = studyId;
                MapSetId = mapSetId;
            }

            /// <summary>
            /// The "Sq" prefix keeps this key apart from other key types built from the same
            /// numeric id.
            /// </summary>
            public string ToKeyString()
            {
                return string.Format("Sq{0}", StudyId);
            }

            #region IEquatable<StudyQualifierKey> Members

            /// <summary>
            /// Only StudyId is compared, in step with GetHashCode below, so keys that differ only
            /// in MapSetId are equal.
            /// </summary>
            public bool Equals(StudyQualifierKey other)
            {
                return StudyId.Equals(other.StudyId);
            }

            #endregion IEquatable<StudyQualifierKey> Members

            #region Overrides

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                // The type test comes before the unboxing cast, so a key of another type returns
                // false instead of throwing InvalidCastException.
                return obj is StudyQualifierKey && Equals((StudyQualifierKey)obj);
            }

            public override int GetHashCode()
            {
                return StudyId.GetHashCode();
            }

            #endregion Overrides
        }

        /// <summary>
        ///     Cached key struct for study qualifier values by qualifier name
        /// </summary>
        private struct StudyQualifiersKey : IItemKey, IEquatable<StudyQualifiersKey>
        {
            public readonly string QualifierName;

            public StudyQualifiersKey(string qualifierName)
            {
                QualifierName = qualifierName;
            }

            public string ToKeyString()
            {
                // A null name gives just "sqk_", because concatenating null adds nothing.
                return "sqk_" + QualifierName;
            }

            #region IEquatable<StudyQualifiersKey> Members

            public bool Equals(StudyQualifiersKey other)
            {
                // This is an ordinal, case-sensitive comparison; two null names count as equal.
                return string.Equals(QualifierName, other.QualifierName);
            }

            #endregion IEquatable<StudyQualifiersKey> Members

            #region Overrides

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return obj is StudyQualifiersKey && Equals((StudyQualifiersKey)obj);
            }

            public override int GetHashCode()
            {
                // A null name hashes to 0, so two null-name keys, which Equals treats as equal,
                // also share a hash code.
                return QualifierName == null ? 0 : QualifierName.GetHashCode();
            }

            #endregion Overrides
        }

        /// <summary>
        ///     Cached key struct for QTL location details
        /// </summary>
        private struct QtlLocationKey : IItemKey, IEquatable<QtlLocationKey>
        {
            public readonly NumId QtlId;
            public readonly NumId? MapSetId;

            public QtlLocationKey(NumId qtlId, NumId? mapSetId = null)
            {
                QtlId = qtlId;
                MapSetId = mapSetId;
            }

            public string ToKeyString()
            {
                // The "qld" prefix keeps this key apart from the study-id and qualifier keys for
                // the same QTL id.
                return string.Format("qld{0}", QtlId);
            }

            public bool Equals(QtlLocationKey other)
            {
                return QtlId.Equals(other.QtlId);
            }

            public override bool Equals(object obj)
            {
                // No separate null check is needed, because the is test is false for null.
                return obj is QtlLocationKey && Equals((QtlLocationKey)obj);
            }

            public override int GetHashCode()
            {
                return QtlId.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Key for cached QTL-to-study-id lookups. Like the other keys, its identity rests on QtlId
    /// alone, and MapSetId is carried only for IndexByMapSet.
    /// </summary>
    public struct QtlStudyIdKey : IItemKey, IEquatable<QtlStudyIdKey>
    {
        public readonly NumId QtlId;
        public readonly NumId? MapSetId;

        public QtlStudyIdKey(NumId qtlId, NumId? mapSetId = null)
        {
            QtlId = qtlId;
            MapSetId = mapSetId;
        }

        public string ToKeyString()
        {
            // The "qsk" prefix keeps this key apart from the "qld" location key for the same QTL
            // id.
            return string.Format("qsk{0}", QtlId);
        }

        public bool Equals(QtlStudyIdKey other)
        {
            return QtlId.Equals(other.QtlId);
        }

        #region Overrides

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is QtlStudyIdKey && Equals((QtlStudyIdKey)obj);
        }

        public override int GetHashCode()
        {
            return QtlId.GetHashCode();
        }

        #endregion Overrides
    }
}
