/*
 * Serves sequence fragments for a genome DNA id by taking what the interval cache already holds
 * and fetching the rest from the wrapped sequence DAO. Cache.LoadIntervals reports missing, cached
 * and corrupted intervals through three callbacks. Missing and corrupted intervals are fetched on
 * their own threads, which save each fragment to the cache as ASCII bytes. Every callback adds to
 * one locked list; the threads are joined, a captured thread exception is rethrown, and the list
 * is merged by IntervalUtils.ConcatenateFragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Qualara.Cache;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Sequence
{
  public class CachingSequenceDao : ICachingSequenceDao
  {
    public IIntervalCache Cache { get; set; }

    public ISequenceDao SequenceDao { get; set; }
    
    /// <summary>
    /// Both dependencies are settable properties, so they are checked on every call rather than at
    /// construction.
    /// </summary>
    public ICollection<KeyValuePair<Interval, string>> GetDirectSequenceFragments(NumId genomeDnaId, ICollection<Interval> intervals)
    {
      if (SequenceDao == null)
      {
        throw new ArgumentNullException(nameof(SequenceDao));
      }
      if (Cache == null)
      {
        throw new ArgumentNullException(nameof(Cache));
      }

      var outputList = new List<KeyValuePair<Interval, string>>();

      // Each stays null unless its callback runs, which is why the joins below use the
      // null-conditional operator.
      Thread writeThread = null;
      Thread corruptedThread = null;
      // Shared by both worker threads; if both fail, the one assigned last is rethrown.
      Exception exceptionInSaveThread = null;

      // One key per genome DNA id, so all intervals of that id are stored and looked up together.
      string cacheKey = "genomeDnaId_" + genomeDnaId;

      Cache.LoadIntervals(cacheKey, intervals, missingIntervals =>
      {
        writeThread = new Thread(() =>
        {
          try
          {
            foreach (var newFragment in SequenceDao.GetDirectSequenceFragments(genomeDnaId, missingIntervals))
            {
              var dataToCache = Encoding.ASCII.GetBytes(newFragment.Value);
              Cache.SaveInterval(cacheKey, newFragment.Key, dataToCache, 0);

              // Locked because this thread, the corrupted-interval thread and the cached-data
              // callback can all add to the list at the same time.
              lock (outputList)
              {
                outputList.Add(newFragment);
              }
            }
          }
          catch (Exception exc)
          {
            exceptionInSaveThread = exc;
          }
        });

        writeThread.Start();
      }, (interval, dataFromCache) =>
      {
        var fragment = Encoding.ASCII.GetString(dataFromCache);

        lock (outputList)
        {
          outputList.Add(new KeyValuePair<Interval, string>(interval, fragment));
        }
      }, corruptedIntervals =>
      {
        // Fetch the corrupted intervals from the DAO again and re-save them in the cache.
        corruptedThread = new Thread(() =>
        {
          try
          {
            foreach (var fragment in SequenceDao.GetDirectSequenceFragments(genomeDnaId, corruptedIntervals))
            {
              var dataToCache = Encoding.ASCII.GetBytes(fragment.Value);
              Cache.SaveInterval(cacheKey, fragment.Key, dataToCache, 0);

              lock (outputList)
              {
                outputList.Add(fragment);
              }
            }
          }
          catch (Exception exc)
          {
            exceptionInSaveThread = exc;
          }
        });

        corruptedThread.Start();
      }, 0);

      // Waiting here makes sure every fetched fragment is in outputList before the list is merged
      // and returned.
      writeThread?.Join();
      corruptedThread?.Join();

      if (exceptionInSaveThread != null)
      {
        throw exceptionInSaveThread;
      }

      return IntervalUtils.ConcatenateFragments(outputList).ToList();
    }

    public int GetSequenceLength(NumId genomeDnaId)
    {
      return SequenceDao.GetSequenceLength(genomeDnaId);
    }

    public bool IsAvailable => SequenceDao != null && Cache != null && SequenceDao.IsAvailable;

    public bool Reconnect()
    {
      return SequenceDao != null && SequenceDao.Reconnect();
    }
  }
}
