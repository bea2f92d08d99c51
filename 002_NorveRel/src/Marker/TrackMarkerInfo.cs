namespace NorveRel.Marker
{
    using Qualara;
    using Qualara.Db;
    using Qualara.Common;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Security.Cryptography;

    using Utf8Json;

    /// <summary>
    /// Часть общей информации о системе и, в особенности, о трек-маркерах,
    /// не предназначенная для обычного использования (отдельно в смысле от обычных запросов,
    /// определяемых фильтрами трек и трек-маркеров). Используется для построения вспомогательных
    /// GUI и отчетов.
    /// </summary>
    public class TrackMarkerInfo
    {
        // { Keys
        /// <summary>
        /// Значение, исполь. для поля 'Key'.</summary>
        /// <remarks>
        /// Н-р, для GUI-списка 'ANY' - признак, что надо прервать все действия -
        /// выбор конкретных значений п.ф. - Type определить по ANY-ключу не получается.
        /// </remarks>
        public const string ANY_KEY = "ANY";

        /// <summary>
        /// Описание ключа ANY.
        /// </summary>
        public const string ANY_VAL = "-- Any --";
        // }

        // { Constructor
        /// <summary>Конструктор по умолчанию.</summary>
        public TrackMarkerInfo()
        {
        }
        // }

        // { Initialization
        /// <summary>
        /// Гарантирует, что коллекции не равны 'null'.
        /// </summary>
        /// <returns>'this'.</returns>
        public TrackMarkerInfo Init()
        {
            // Each collection is created only when null, so existing content, including any "any"
            // entries, is kept and calling this twice is harmless.
            if (this.MarkerTypes == null)
            {
                this.MarkerTypes = new Dictionary<string, string>();
            }

            if (this.SrcOrganisms == null)
            {
                this.SrcOrganisms = new Dictionary<NumId, string>();
            }

            if (this.MarkerSources == null)
            {
                this.MarkerSources = new List<string>();
            }

            if (this.MarkerQualifiers == null)
            {
                this.MarkerQualifiers = new Dictionary<string, string>();
            }

            if (this.MappingQualifiers == null)
            {
                this.MappingQualifiers = new Dictionary<string, string>();
            }

            // Returns the same object so calls can be chained, as AddAny does.
            return this;
        }

        /// <summary>
        /// Добавляет значение для опции '-- Любое --' в коллекции 'markerTypes' и
        /// 'srcOrganisms' и на первое место в коллекцию 'markerSources'.
        /// </summary>
        /// <param name="strAny">Значение для опции '-- Любое --'.</param>
        /// <returns>Объект 'TrackMarkerInfo'.</returns>
        public TrackMarkerInfo AddAny(string strAny = null)
        {
            // Makes sure every collection exists before the "any" entries are written into them.
            this.Init();

            string value = strAny ?? ANY_VAL;
            // Indexer assignment replaces an existing entry, so calling this again with other text
            // changes the label instead of throwing.
            this.MarkerTypes[TrackMarkerInfo.ANY_KEY] = value;
            // The invalid id stands for "any organism", so it cannot clash with a real organism
            // id.
            this.SrcOrganisms[NumId.INVALID_ID] = value;
            // The check stops repeated calls from stacking several "any" entries at the head of
            // the list. It matches by text, so a real source equal to the "any" text also blocks
            // the insert.
            if(!this.MarkerSources.Contains(value))
            {
                // The "any" choice goes first so it heads the source list; the dictionaries have
                // no order, and their "any" entry is placed by the sorted copies instead.
                this.MarkerSources.Insert(0, value);
            }

            return this;
        }
        // }

        // { Methods for loading
        /// <summary>
        /// Определяет "состояние" объекта- какая информации загружена, а какая - еще нет.
        /// </summary>
        /// <returns>Флаги, информирующие о "составе" информации в объекте.</returns>
        public TrackMarkerInfoOptions GetLoadOptions()
        {
            TrackMarkerInfoOptions options = TrackMarkerInfoOptions.None;
            // An empty collection counts as not loaded, the same as null, so an object filled only
            // by Init still asks for every part.
            if (this.MarkerTypes == null || this.MarkerTypes.Count == 0)
            {
                // The Generic flag is raised only by marker types; organisms and sources are not
                // checked and are taken to load together with them.
                options |= TrackMarkerInfoOptions.Generic;
            }

            if (this.MappingQualifiers == null || this.MappingQualifiers.Count == 0)
            {
                options |= TrackMarkerInfoOptions.MappingQualifiers;
            }

            if (this.MarkerQualifiers == null || this.MarkerQualifiers.Count == 0)
            {
                options |= TrackMarkerInfoOptions.MarkerQualifiers;
            }

            return options;
        }
        // }

        // { Methods of work with properties
        /// <summary>
        /// Выполняет "слияние" двух 'TrackMarkerInfo' объектов. Причем, все не "null" и непустые
        /// свойства из 'other' присваиваются одноименным свойствам 'this' (даже если такие свойства
        /// уже не 'null'. При этом исходные "старые" свойства 'this' сборщиком мусора удаляются).
        /// </summary>
        /// <param name="other">Другой объект 'TrackMarkerInfo'.</param>
        /// <returns>'this'.</returns>
        public TrackMarkerInfo Merge(TrackMarkerInfo other)
        {
            // Only non-empty collections replace ours, so a partial load never wipes data already
            // held. The references are shared, not copied, so later edits to either object show in
            // both.
            if (other.MarkerTypes != null && other.MarkerTypes.Count > 0)
            {
                MarkerTypes = other.MarkerTypes;
            }

            if (other.SrcOrganisms != null && other.SrcOrganisms.Count > 0)
            {
                SrcOrganisms = other.SrcOrganisms;
            }

            if (other.MarkerSources != null && other.MarkerSources.Count > 0)
            {
                MarkerSources = other.MarkerSources;
            }

            if (other.MappingQualifiers != null && other.MappingQualifiers.Count > 0)
            {
                MappingQualifiers = other.MappingQualifiers;
            }

            if (other.MarkerQualifiers != null && other.MarkerQualifiers.Count > 0)
            {
                MarkerQualifiers = other.MarkerQualifiers;
            }

            return this;
        }
        // }

        // { Properties
        /// <summary>
        /// Список типов трек-маркеров.
        /// </summary>
        public IDictionary<string, string> MarkerTypes { get; set; }

        /// <summary>
        /// Список выделенных источников происхождения гибридных организмов.
        /// </summary>
        public IDictionary<NumId, string> SrcOrganisms { get; set; }

        /// <summary>
        /// Список источников происхождения данных по трек-маркерам.
        /// </summary>
        public IList<string> MarkerSources { get; set; }

        /// <summary>
        /// Дополнительные спецификаторы для найденных позиций.
        /// </summary>
        public IDictionary<string, string> MappingQualifiers { get; set; }

        /// <summary>
        /// Дополнительные спецификаторы позиции (для нормированной позиции, но, м.б.,
        /// они используются для любых типов) трек-маркера.
        /// </summary>
        public IDictionary<string, string> MarkerQualifiers { get; set; }
        // }
    }

    /// <summary>
    /// Структура для сортировки списков, лежащих в 'TrackMarkerInfo' элементов
    /// (передаются через поле структуры).
    /// </summary>
    public struct SortedTrackMarkerInfo
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="trackMarkerInfo">Источник списков.</param>
        public SortedTrackMarkerInfo(TrackMarkerInfo trackMarkerInfo)
        {
            // Keeps a reference to the source object; the sorted lists below are snapshots taken
            // here and do not follow later changes to its dictionaries.
            TrackMarkerInfo = trackMarkerInfo;
            SortedMarkerTypes = CopyList<string>(trackMarkerInfo.MarkerTypes);
            SortedOrganisms = CopyList<NumId>(trackMarkerInfo.SrcOrganisms);
        }

        // { Methods
        /// <summary>
        /// Создает копию списка в виде массива и сортирует его.
        /// </summary>
        /// <typeparam name="T">Тип ключа.</typeparam>
        /// <param name="dict">Коллекция пар для перевода ключ-значение.</param>
        /// <returns>
        /// Массив 'KeyValuePair', который м.б. отсортирован без метния исходного списка.
        /// </returns>
        private static IList<KeyValuePair<T, string>> CopyList<T>(
            IDictionary<T, string> dict)
        {
            // A missing dictionary gives a null list rather than an empty one, so readers of the
            // sorted fields must check for null.
            if (dict == null)
                return null;

            // ToList copies the pairs, so sorting never reorders or alters the source dictionary.
            var arr = dict.ToList();
            arr.Sort(ComparePairs);
            return arr;
        }

        private static int ComparePairs<T>(KeyValuePair<T, string> x, KeyValuePair<T, string> y)
        {
            // Pairs are ordered by display text using natural comparison, so "Chr2" comes before
            // "Chr10"; the keys play no part in the order.
            return QualaraUtil.NaturalCompare(x.Value, y.Value, false);
        }
        // }

        // { Fields
        /// <summary>
        /// Источник списков.
        /// </summary>
        public TrackMarkerInfo TrackMarkerInfo;

        /// <summary>
        /// Массив записей типов трек-маркеров (кеш-отсортированный).
        /// </summary>
        public readonly IList<KeyValuePair<string, string>> SortedMarkerTypes;

        /// <summary>
        /// Массив записей выделенных источников происхождения гибридных организмов
        /// (кеш-отсортированный).
        /// </summary>
        public readonly IList<KeyValuePair<NumId, string>> SortedOrganisms;
        // }
    }
}
