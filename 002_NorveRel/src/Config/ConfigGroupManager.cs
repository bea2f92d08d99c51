/*
 * Tracks the resources of one configuration group by name. For each resource type it keeps a gate
 * that points at the enabled online resource with the lowest poll latency, and a second table does
 * the same for writable resources only. Adding a resource, enabling or disabling one, or a
 * finished poll rebuilds those tables under the group's lock and then wakes waiters outside it. A
 * GatedResource lets a caller block until its type is decided: some resource is online, every
 * enabled one has reported a poll result, or none is enabled. Features are merged once at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Qualara.Collections.Generic;
using NorveRel.Auth;
using JetBrains.Annotations;
using log4net;

namespace NorveRel.Config {
    internal class InformedGroup : IDisposable {

        internal readonly IDictionary<string, InformedResource> Resources;
        /// <summary>
        /// Types with two or more resources in this group. Add replaces this with a new set instead
        /// of changing it in place, and HasMultipleResources reads it without taking the lock.
        /// </summary>
        private HashSet<Type> resourcesWithMultipleConfigs;

        public string GroupName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Per-type gates. Each rebuild builds a new dictionary and assigns it here.
        /// </summary>
        internal IDictionary<Type, GatedResource> FastResources { get; set; }
        internal IDictionary<Type, GatedResource> FastWritableResources { get; set; }

        internal IDictionary<string, FeatureConfig> CombinedFeatures { get; set; }

        /// <summary>
        /// Invoked after a poll result has rebuilt the tables, outside the lock, with this group
        /// and the polled resource.
        /// </summary>
        internal Action<InformedGroup, InformedResource> OnLatencyChanged;
        
        public InformedGroup(ResourceConfigGroup group, IDictionary<string, FeatureConfig> baseFeatures)
        {
            GroupName = group.Name;
            Description = group.Description;
            Resources = new Dictionary<string, InformedResource>();
            FastResources = new ArrayListDictionary<Type, GatedResource>();
            FastWritableResources = new ArrayListDictionary<Type, GatedResource>();
            resourcesWithMultipleConfigs = new HashSet<Type>();

            OnLatencyChanged = null;

            CombinedFeatures = MergeFeatures(baseFeatures, group.Features);
        }

        /// <summary>
        /// Starts from a copy of the base features, then adds each group feature or replaces the
        /// base entry with a new FeatureConfig. In that new entry, Name, Label and Description fall
        /// back to the base value when null, while Enabled always comes from the group. For
        /// example, base {Label="X", Enabled=true} with group {Label=null, Enabled=false} gives
        /// Label "X" and Enabled false.
        /// </summary>
        private static IDictionary<string, FeatureConfig> MergeFeatures(IDictionary<string, FeatureConfig> baseFeatures, IList<FeatureConfig> groupFeatures)
        {
            var combinedFeatures = new Dictionary<string, FeatureConfig>();
            if (baseFeatures != null)
            {
                combinedFeatures.AddRange(baseFeatures);
            }

            if (groupFeatures != null)
            {
                foreach (var groupFeature in groupFeatures)
                {
                    FeatureConfig baseFeature;
                    if (!combinedFeatures.TryGetValue(groupFeature.Name, out baseFeature))
                    {
                        combinedFeatures.Add(groupFeature.Name, groupFeature);
                    }
                    else
                    {
                        combinedFeatures[groupFeature.Name] = new FeatureConfig
                        {
                            Name = groupFeature.Name ?? baseFeature.Name,
                            Label = groupFeature.Label ?? baseFeature.Label,
                            Description = groupFeature.Description ?? baseFeature.Description,
                            Enabled = groupFeature.Enabled
                        };
                    }
                }
            }

            return combinedFeatures;
        }

        /// <summary>
        /// Updates Enabled on the named resource, then rebuilds the fast tables for its type under
        /// the lock. Gates that became ready are woken only after the lock is released.
        /// </summary>
        internal InformedResource EnableResource(string name, bool enabled)
        {
            InformedResource res;
            IList<GatedResource> resourcesToSignal;

            lock (this)
            {
                if (Resources.TryGetValue(name, out res))
                {
                    if (res.Enabled != enabled)
                    {
                        res.Enabled = enabled;
                    }
                }

                resourcesToSignal = RebuildFastResources(res);
            }

            SignalResources(resourcesToSignal);
            return res;
        }

        /// <summary>
        /// Rejects a duplicate name with ArgumentException. The new resource receives the group's
        /// poll-complete callback, so its later poll results rebuild this group's tables.
        /// </summary>
        internal InformedResource Add([NotNull]IResourceConfig resource, PollHandler pollHandler, int pollTimeoutMillis = InformedResource.DEFAULT_POLL_TIMEOUT_MILLIS, bool enabled = true)
        {
            lock (this)
            {
                if (Resources.ContainsKey(resource.Name))
                {
                    throw new ArgumentException("Resource named " + resource.Name + " already exists");
                }

                var res = new InformedResource(GroupName, resource, pollHandler, pollTimeoutMillis)
                {
                    OnPollComplete = OnResourcePollComplete,
                    Enabled = enabled
                };

                var newResourceSetsWithMultipleConfigs = new HashSet<Type>(resourcesWithMultipleConfigs);
                var resourceType = resource.GetType();
                // Checked before the new entry is added, so the second resource of a type is the
                // one that marks the type as having multiple configs.
                if (Resources.Values.Any(v=> v.Resource.GetType() == resourceType))
                {
                    newResourceSetsWithMultipleConfigs.Add(resourceType);
                }

                Resources.Add(resource.Name, res);
                resourcesWithMultipleConfigs = newResourceSetsWithMultipleConfigs;
                RebuildFastResources(res);

                return res;
            }
        }

        /// <summary>
        /// Starts a poll for each enabled resource; polls run on their own threads, so this returns
        /// without waiting for results.
        /// </summary>
        public void PollAsync()
        {
            lock (this)
            {
                foreach (var resource in Resources.Values.Where(r => r.Enabled))
                {
                    resource.PollAsync();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public bool HasMultipleResources(Type resourceType)
        {
            return resourcesWithMultipleConfigs.Contains(resourceType);
        }

        /// <summary>
        /// Always rebuilds the all-resources table; the writable table is rebuilt only when the
        /// changed resource is writable. Returns the gates that should be woken.
        /// </summary>
        private IList<GatedResource> RebuildFastResources(InformedResource newResource)
        {
            var resourcesToSignal = new List<GatedResource>(FastResources?.Count ?? 10);

            FastResources = RebuildFastResources(FastResources, newResource, resourcesToSignal);
            if (!newResource.Resource.ReadOnly)
            {
                FastWritableResources = RebuildFastResources(FastWritableResources, newResource, resourcesToSignal);
            }

            return resourcesToSignal;
        }

        /// <summary>
        /// If the type has no gate yet, this creates one; if the resource is already online, it
        /// becomes the target and the gate is ready at once, and only that case skips the readiness
        /// pass. Otherwise this picks the enabled online resource of the type with the lowest
        /// latency, skipping read-only ones for the writable table. For example, latencies of 40
        /// and 15 pick the 15 ms resource, and no online resource leaves the target null.
        /// </summary>
        private IDictionary<Type, GatedResource> RebuildFastResources(IDictionary<Type, GatedResource> originalResources, InformedResource newResource, IList<GatedResource> resourcesToSignal)
        {
            var updatedResources = new ArrayListDictionary<Type, GatedResource>(originalResources);
            var resourceType = newResource.Resource.GetType();
            // Recognises the writable table by reference, so it depends on being passed the
            // current FastWritableResources instance before that property is reassigned.
            var writableOnly = ReferenceEquals(originalResources, FastWritableResources);

            GatedResource updatedResource;
            var updateAllResourceOfType = true;
            if (!updatedResources.TryGetValue(resourceType, out updatedResource))
            {
                updatedResource = new GatedResource();
                if (newResource.IsOnline)
                {
                    updatedResource.Resource = newResource;
                    updatedResource.Ready = true;
                    updateAllResourceOfType = false;
                }

                updatedResources[resourceType] = updatedResource;
            }
            else
            {
                InformedResource bestResource = null;
                long lowestLatency = long.MaxValue;

                foreach (var available in Resources.Values)
                {
                    if (available.Resource.GetType() != resourceType || !available.Enabled || (writableOnly && available.Resource.ReadOnly))
                    {
                        continue;
                    }

                    var latency = available.LastPollResult.LatencyMillis;
                    if (available.IsOnline && latency < lowestLatency)
                    {
                        lowestLatency = latency;
                        bestResource = available;
                    }
                }

                updatedResource.Resource = bestResource;
            }

            // The readiness pass covers every type in the table, not just the changed one.
            if (updateAllResourceOfType)
            {
                foreach (var resourceKvp in updatedResources)
                {
                    var gatedRes = resourceKvp.Value;

                    var numRes = 0;
                    var numOnline = 0;
                    var numPollCount = 0;

                    foreach (var v in Resources.Values)
                    {
                        if (v.Resource.GetType() != resourceKvp.Key || !v.Enabled)
                        {
                            continue;
                        }

                        numRes++;
                        if (v.IsOnline)
                        {
                            numOnline++;
                        }
                        else if (v.LastPollResult.PollStatus != ResourcePollResult.Status.Unknown)
                        {
                            numPollCount++;
                        }
                    }

                    // A gate is ready when the type has no enabled resource, when at least one is
                    // online, or when every enabled one has a known poll status. For example,
                    // three enabled resources with one Timeout and two Unknown stay not ready.
                    // Once all three report, the gate becomes ready even with none online, and
                    // WaitForResource then returns false because Resource is null.
                    var makeReady = numRes == 0 || numOnline > 0 || numPollCount == numRes;
                    lock (gatedRes)
                    {
                        gatedRes.Ready = makeReady;
                    }

                    if (makeReady)
                    {
                        resourcesToSignal.Add(gatedRes);
                    }
                }
            }

            return updatedResources;
        }

        /// <summary>
        /// Unknown results, which aborted polls record, are ignored, so they neither rebuild the
        /// tables nor fire OnLatencyChanged.
        /// </summary>
        private void OnResourcePollComplete(InformedResource res)
        {
            if (res.LastPollResult.PollStatus == ResourcePollResult.Status.Unknown)
            {
                return;
            }

            IList<GatedResource> resourcesToSignal = null;

            lock (this)
            {
                resourcesToSignal = RebuildFastResources(res);
            }

            SignalResources(resourcesToSignal);
            OnLatencyChanged?.Invoke(this, res);
        }

        private static void SignalResources(IEnumerable<GatedResource> resourcesToSignal)
        {
            foreach (var gatedRes in resourcesToSignal)
            {
                gatedRes.SignalResourceReady();
            }
        }

        /// <summary>
        /// Disposes every resource, then wakes every gate so no caller stays blocked in
        /// WaitForResource.
        /// </summary>
        public void Dispose()
        {
            if (Resources != null)
            {
                foreach (var resource in Resources.Values)
                {
                    resource.Dispose();
                }
            }

            if (FastResources != null)
            {
                SignalResources(FastResources.Values);
            }

            if (FastWritableResources != null)
            {
                SignalResources(FastWritableResources.Values);
            }
        }
    }

    /// <summary>
    /// Gate for one type's chosen resource; waiters block on this object's monitor until
    /// SignalResourceReady sets Ready.
    /// </summary>
    internal class GatedResource : IDisposable
    {
        public InformedResource Resource { get; set; }
        public bool Ready { get; set; }

        public GatedResource()
        {
            Ready = false;
        }

        /// <summary>
        /// Ready is checked again inside the lock, so a signal that arrives between the first check
        /// and taking the lock is not missed. Returns false on timeout; otherwise it returns
        /// whether a resource was chosen.
        /// </summary>
        public bool WaitForResource(int timeoutMillis)
        {
            if (!Ready)
            {
                lock (this)
                {
                    if (!Ready)
                    {
                        if (!Monitor.Wait(this, timeoutMillis))
                        {
                            return false;
                        }
                    }
                }
            }

            return Resource != null;
        }

        /// <summary>
        /// Sets Ready and wakes every waiter; used both after rebuilds and on disposal.
        /// </summary>
        public void SignalResourceReady()
        {
            lock (this)
            {
                Ready = true;
                Monitor.PulseAll(this);
            }
        }

        public void Dispose()
        {
            SignalResourceReady();
        }
    }
}
