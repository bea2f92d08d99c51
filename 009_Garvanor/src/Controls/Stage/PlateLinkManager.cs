/*
 * Keeps one in-memory table of link preferences between map pairs, loaded from LinkSettingsDao on
 * the first read or update under a shared lock. Reads return the stored matrix for two map ids.
 * Updates change the table in place, then queue a save of the whole table in the task queue's
 * settings bucket. LinkSettingsDao must be set before the first call, and Queue before any update.
 */
using Qualara;
using Qualara.Collections;
using Qualara.Common;
using Qualara.Diagnostics;
using Qualara.Threading;
using NorveRel.Plate.Link;
using NorveRel.Session;
using TorleNex.Common;
using LandaNor.EngineLib;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Garvanor.Controls.Stage
{
  public class PlateLinkManager
  {
    private ITaskQueue queue;

    private IBucket settingsBucket;

    private LinkPreferenceTable prefs;

    public NorveRel.Plate.Link.ILinkSettingsDao LinkSettingsDao { get; set; }

    public ITaskQueue Queue
    {
      get
      {
        return queue;
      }
      set
      {
        // Each newly assigned queue gets its own bucket, while assigning the same queue again
        // keeps the existing bucket.
        if (!object.ReferenceEquals(queue, value))
        {
          queue = value;
          settingsBucket = queue.CreateBucket(1, "PlateLinkManager.Settings");
        }
      }
    }

    public ISessionLogger Logger { get; set; }

    private readonly object SyncRoot = new object();

    public PlateLinkManager()
    {
      prefs = null;
    }

    public TrackLinkMatrix GetLinkPreferences(Plate fromPlate, Plate toPlate)
    {
      return GetLinkPreferences(fromPlate.MapItem, toPlate.MapItem);
    }

    public TrackLinkMatrix GetLinkPreferences(NorveRel.CommonModels.IMapItem map1, NorveRel.CommonModels.IMapItem map2)
    {
      // Plates without a map item give null instead of a lookup.
      if (map1 == null || map2 == null)
      {
        return null;
      }

      lock (SyncRoot)
      {
        if (prefs == null)
        {
          // A null load result is replaced by an empty table, so later calls do not load again.
          prefs = LinkSettingsDao.LoadLinkPreferences() ?? new LinkPreferenceTable();
        }

        return prefs.GetLinkPreferences(map1.MapId, map2.MapId);
      }
    }

    public void UpdateLinkPreferencesAsync(TrackLinkMatrix newPrefs)
    {
      if (newPrefs == null || !newPrefs.ColumnMapId.IsValid || !newPrefs.RowMapId.IsValid)
      {
        return;
      }

      LinkPreferenceTable fp;
      lock (SyncRoot)
      {
        if (prefs == null)
        {
          // If no load has happened yet, the stored table is loaded first so an update keeps the
          // existing preferences.
          prefs = LinkSettingsDao.LoadLinkPreferences() ?? new LinkPreferenceTable();
        }
        prefs.SetMapPreferences(newPrefs.RowMapId, newPrefs.ColumnMapId, newPrefs);
        // fp refers to the live table rather than a copy, so the queued save writes whatever the
        // table holds when it runs, including later updates.
        fp = prefs;
      }

      // The predicate accepts any table argument, so the cancel request covers all queued tasks of
      // this argument type before the new save is enqueued.
      Queue.CancelByArgs<LinkPreferenceTable>(
        fpList => true);

      Queue.EnqueueTask(
        (LinkPreferenceTable fpList, ITaskStatus status) =>
        {
          LinkSettingsDao.SaveLinkPreferences(
            fpList);
          return true;
        },
        (fpList, retval) =>
        {
        },
        fp,
        settingsBucket);
    }
  }
}
