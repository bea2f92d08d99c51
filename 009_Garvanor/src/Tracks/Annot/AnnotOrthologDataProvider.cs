/*
 * Loads the ortholog count data for one annotation track on demand and manages whether its
 * ortholog-shadow subtrack is visible. The constructor builds a single-task executor. Its worker
 * reads compressed counts from PlateStore, and its completion callback stores the result in _data
 * and raises DataReady. LoadData starts that executor until a result has been stored. Visibility
 * reads and writes go through UserSettingsManager under a subtrack name built from the track name,
 * and each successful write raises VisibilityChanged.
 */
using System;
using NorveRel.Annot;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using Qualara.Db;
using Qualara.Threading;
using Garvanor.IoC;
using Garvanor.UserSettings;

namespace Garvanor.Tracks.Annot
{
    public class AnnotOrthologDataProvider
    {
        public const bool IS_TRACK_SHOWN_BY_DEFAULT = true;
        public const string CONTEXT_SUBTRACK_SHOW_LABEL = "Show ortholog shadows";
        public const string CONTEXT_SUBTRACK_HIDE_LABEL = "Hide ortholog shadows";

        /// <summary>
        /// The track name goes between dollar signs, so a track named Genes gives the subtrack key
        /// "$Genes$Orthologs".
        /// </summary>
        private const string SUBTRACK_NAME_FORMAT = "${0}$Orthologs";

        private readonly IMapItem mapItem;
        private readonly NumId? trackId;
        private readonly string subTrackName;

        /// <summary>
        /// Null until the first load finishes. After that it is never null again, even when nothing
        /// was stored, because the worker then returns an empty count object.
        /// </summary>
        private AnnotTrackOrthologCount _data;

        private readonly SingleTaskExecutor<NumId, AnnotTrackOrthologCount> dataLoadExecutor;

        public event EventHandler<AnnotOrthologDataReadyEventArgs> DataReady;
        public event EventHandler<AnnotOrthologVisibilityEventArgs> VisibilityChanged;

        public PlateStore PlateStore { get; set; }
        public UserSettingsManager UserSettingsManager { get; set; }

        public bool IsBusy => dataLoadExecutor.IsBusy;

        /// <summary>
        /// Callers get null both before loading and when the loaded object has no counts, so this
        /// property cannot tell those cases apart; IsEmpty follows the same rule.
        /// </summary>
        public AnnotTrackOrthologCount Data => (_data?.AnnotOrthologCount == null) ? null : _data;

        public bool IsEmpty => _data?.AnnotOrthologCount == null;


        public AnnotOrthologDataProvider(IMapItem mapItem, TrackInfo trackInfo)
        {
            // Runs first, before SetSubtrackDefaultVisibility at the end of the constructor reads
            // UserSettingsManager.
            Hades.AutoWire(this);

            this.mapItem = mapItem;
            trackId = trackInfo.TrackId;

            subTrackName = string.Format(SUBTRACK_NAME_FORMAT, trackInfo.Name);

            dataLoadExecutor = new SingleTaskExecutor<NumId, AnnotTrackOrthologCount>(
                id =>
                {
                    var countCompressed = PlateStore?.LoadAnnotTrackOrthologCount(id);

                    // A missing record and a record without bytes both give an empty result
                    // instead of null, which keeps LoadData from trying again.
                    if (countCompressed?.CompressedBytes == null)
                    {
                        return new AnnotTrackOrthologCount();
                    }

                    return new AnnotTrackOrthologCount
                    {
                        AnnotOrthologCount = AnnotTrackOrthologCount.Decompress(countCompressed.CompressedBytes)
                    };
                },
                (id, res) =>
                {
                    _data = res;

                    // Passes Data rather than res, so handlers receive null when no counts were
                    // stored.
                    DataReady?.Invoke(this, new AnnotOrthologDataReadyEventArgs(Data));
                })
            { AlwaysExecute = false };

            SetSubtrackDefaultVisibility();
        }

        public void LoadData()
        {
            // Without a track id there is nothing to load, and any stored result, even an empty
            // one, stops further loads.
            if (!trackId.HasValue || _data != null)
                return;

            dataLoadExecutor.Execute(trackId.Value);
        }

        private void SetSubtrackDefaultVisibility()
        {
            if (mapItem != null)
            {
                UserSettingsManager?.AddDefaultDbVisibility(mapItem, subTrackName, IS_TRACK_SHOWN_BY_DEFAULT);
            }
        }

        public bool IsSubtrackVisible(bool vertical)
        {
            // Reports the subtrack as hidden when the map item or the settings manager is missing.
            return mapItem != null && UserSettingsManager != null && UserSettingsManager.IsTrackVisible(mapItem, subTrackName, vertical);
        }

        public void SetSubtrackVisibility(bool showTrack, bool vertical)
        {
            if (UserSettingsManager != null && mapItem != null)
            {
                UserSettingsManager.SetTrackVisibility(mapItem, subTrackName, showTrack, vertical);

                // Raised only after the setting is written, and not at all when either dependency
                // is missing.
                VisibilityChanged?.Invoke(this, new AnnotOrthologVisibilityEventArgs(showTrack, vertical));
            }
        }
    }


    public class AnnotOrthologDataReadyEventArgs : System.EventArgs
    {
        public AnnotTrackOrthologCount OrthologCount { get; protected set; }

        public AnnotOrthologDataReadyEventArgs(AnnotTrackOrthologCount orthologCount)
        {
            OrthologCount = orthologCount;
        }
    }

    public class AnnotOrthologVisibilityEventArgs : System.EventArgs
    {
        public bool IsVisible { get; protected set; }
        public bool ForVerticalMode { get; protected set; }

        public AnnotOrthologVisibilityEventArgs(bool isVisible, bool forVerticalMode)
        {
            IsVisible = isVisible;
            ForVerticalMode = forVerticalMode;
        }
    }
}
