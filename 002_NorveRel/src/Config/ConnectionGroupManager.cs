using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Qualara.Common;
using Qualara.Config;
using Qualara.Collections.Generic;
using Qualara.IO;
using Qualara.Threading;

using JetBrains.Annotations;

using ExceptionAs = Qualara.Common.ExceptionExtension;

namespace NorveRel.Config
{
	public class ConnectionGroupManager : IDbCredentialsManager, IConnectionStatusProvider, IConfigFileLoader, IDisposable
	{
		/// <summary>
		/// Lock for changes in config. Get methods can be called from any thread.
		/// </summary>
		private readonly object SyncRoot = new object();
		private IDictionary<Type, PollHandler> pollHandlers;
		private ResourceConfigPrefs prefs;
 		private readonly IDictionary<string, FeatureConfig> defaultFeatures;
		private IDictionary<string, ResourceConfigGroup> configGroups;
		private readonly IDictionary<string, InformedGroup> groups;
		private InformedGroup selectedGroup;
		[CanBeNull] private QualaraTimer pollTimer;
		private bool configLoaded;

		public int PollIntervalMinutes { get; set; }
		public int FastLatencyMillis { get; set; }
		public int AcceptableLatencyMillis { get; set; }
		public int TimeoutMillis { get; set; }
		[CanBeNull] public ResourceConfigFile ConfigFile { get; set; }

		/// <summary>
		/// If set, ActiveLatencyChanged, SelectedGroupChanged events will be forwarded to this control.
		/// </summary>
		[CanBeNull] public ISynchronizeInvoke MainForm { get; set; }

		public event EventHandler ActiveLatencyChanged;
		public event EventHandler SelectedGroupChanged;

		[CanBeNull] public IList<Type> ActiveLatencyResourceTypes { get; set; }

		/// <summary>
		/// If enabled, can fail to call TakeOffline with TimeoutMillis*2 delays in case every connection fails.
		/// Use in cases where server is always-on and doesn't have downtimes like weekends and nights. 
		/// </summary>
		public bool AlwaysOnline { get; set; }


		[CanBeNull] public T Get<T>(bool readOnly = true) where T : class, IResourceConfig {
			if (!configLoaded) {
				lock (SyncRoot) {
					if (!configLoaded) {
		#if DEBUG
						Console.WriteLine("Waiting for config to load");
		#endif
						System.Threading.Monitor.Wait(SyncRoot, TimeoutMillis );
					}
				}
			}

			if (selectedGroup == null)
				return null;
			var resourceType = typeof(T);
			var logActiveLatency = ActiveLatencyResourceTypes != null
				&& ActiveLatencyResourceTypes.Contains(resourceType)
				&& selectedGroup.HasMultipleResources(resourceType);

			if (logActiveLatency && MainForm != null && !MainForm.InvokeRequired) {
				var message = string.Concat(
					"Trying to access DB/API connections from the UI thread: ", resourceType.Name, " ",
					Environment.StackTrace.FilterStackTrace(), "\n" );
				Console.WriteLine("WARNING:" + message);
				System.Diagnostics.Trace.TraceWarning(message);
			}

			var resources = readOnly ? selectedGroup.FastResources : selectedGroup.FastWritableResources;
			GatedResource gated;
			if (resources == null || !resources.TryGetValue(resourceType, out gated))
				return null;

			if (logActiveLatency)
				gated.WaitForResource(TimeoutMillis);

			var resource = gated.Resource?.Resource;
			if (resource == null) {
				if (logActiveLatency) { // active latency resources are never returned from fast or unregistered array
					#if DEBUG
					Console.WriteLine( resourceType.Name + " still offline, giving up." );
					#endif
					return null;
				}
				resource = selectedGroup.Resources.Values.FirstOrDefault(r => r.Resource?.GetType() == resourceType && !r.IsOffline)?.Resource;
				if (resource == null) {
					#if DEBUG
					Console.WriteLine("Getting offline connection of type " + resourceType.Name);
					#endif
					resource = selectedGroup.Resources.Values.FirstOrDefault(r => r.Resource?.GetType() == resourceType)
						?.Resource; 
				}
			}
			return resource as T;
		}

		public ConnectionGroupStatus? SelectedGroup {
			get {
				var selected = this.selectedGroup;
				return selected == null ? null : CreateConnectionGroupStatus(selected);
			}
		}

		public IList<ConnectionGroupStatus> AllGroups {
			get {
				lock (SyncRoot) {
					return groups?.Select(kvp => CreateConnectionGroupStatus(kvp.Value)).ToList();
				}
			}
		}
		

		public IList<ConnectionStatus> ActiveConnections { get {
			var officialConnections = this.selectedGroup?.FastResources;
			var resourceTypes = this.ActiveLatencyResourceTypes;
			var res = new List<ConnectionStatus>();
			if (resourceTypes == null || resourceTypes.Count == 0 || officialConnections == null)
				return res;
			foreach (var resourceType in resourceTypes) {
				var resource = officialConnections
					.FirstOrDefault(kvp=>kvp.Key==resourceType
					    && kvp.Value.Resource != null
						&& kvp.Value.Resource.IsOnline)
					.Value?.Resource;
				if (resource != null)
					res.Add(CreateConnectionStatus(resource));
			}
			return res;
		} }

		/// <summary>
		/// Current configuration preferences for saving in this session.
		/// </summary>
		public ResourceConfigPrefs Preferences {
			get {
				lock (SyncRoot) {
					var newPrefs = new ResourceConfigPrefs {
						SelectedGroupName = selectedGroup?.GroupName,
						GroupPreferences = new ArrayListDictionary<string, ResourceGroupPref>()
					};
					foreach (var ig in groups.Values) {
						var pg = new ResourceGroupPref {
							Name = ig.GroupName,
							Enabled = true,
							ResourceConfigPrefs = new ArrayListDictionary<string, ResourcePref>()
						};
						foreach (var ir in ig.Resources.Values) {
							pg.ResourceConfigPrefs.Add(ir.Name, new ResourcePref {
								Name = ir.Name,
								Enabled = ir.Enabled,
								LastPollResult = ir.LastPollResult
							});
						}
						newPrefs.GroupPreferences.Add(pg.Name, pg);
					}
					return newPrefs;
				}
			}
		}

		protected virtual string ResolveTypeCode(IResourceConfig resource) => null;


		#region Configuration: Polling, refreshing, changing prefs


		/// <returns>Success</returns>
		public bool SelectGroup( string name) {
			lock (SyncRoot) {
				if (Equals(selectedGroup?.GroupName, name) )
					return true; // selected same group
				InformedGroup group;
				if (!this.groups.TryGetValue(name, out group))
					return false; // group doesn't exist

				group.PollAsync(); // refresh group, show new latencies even at old not-yet-but-soon-selected group
				this.selectedGroup = group;
			}
			OnActiveLatencyChanged();
			OnSelectedGroupChanged();
			return true;
		}

		public ConnectionGroupStatus? GetGroup(string groupName) {
			lock (SyncRoot) {
				InformedGroup group;
				if (groups != null && groups.TryGetValue(groupName, out group)) {
					return CreateConnectionGroupStatus(group);
				}
				return null;
			}
		}
		
		public bool EnableResource(string groupName, string resourceName, bool enabled) {
			lock (SyncRoot) {
				InformedGroup ig;
				if (!groups.TryGetValue(groupName, out ig))
					return false;
				var ir = ig.EnableResource(resourceName, enabled);
				if (enabled && ir != null) {
					ir.PollAsync();
					return true;
				}
			}
			return false;
		}

		public void MergePrefs(ResourceConfigPrefs newPrefs) {
			var prefsToMerge = newPrefs?.GroupPreferences;
			if (prefsToMerge == null)
				return;
			var anyChanges = false;
			lock (SyncRoot) {
				foreach (var groupPref in prefsToMerge.Values) {
					var resConfs = groupPref.ResourceConfigPrefs;
					InformedGroup ig;
					// if resConfs.Count==0 && groupPref.Enabled==false, we could also destroy the group,
					// currently we keep the disabled group but don't start any pollers		
					if (resConfs == null || resConfs.Count == 0 || !groups.TryGetValue(groupPref.Name, out ig))
						continue;
					var anyRes = false;
					foreach (var resConf in resConfs.Values) {
						if (ig.EnableResource(resConf.Name, resConf.Enabled) != null)
							anyRes = true;
					}
					if (anyRes) {
						anyChanges = true;
						// full poll everything, maybe mix to update display without full repoll?)
						ig.PollAsync();
					}
				}
			}
			if (anyChanges) {
				OnActiveLatencyChanged();
				OnSelectedGroupChanged();
			}
		}

		/// <summary>
		/// Starts polling the named group in a background thread.
		/// </summary>
		public bool PollGroupAsync(string groupName) {
			if (groupName == null)
				return false;
			lock (SyncRoot) {
				InformedGroup group;
				if (groups.TryGetValue(groupName, out group)) {
					group.PollAsync();
					return true;
				}
			}
			return false;
		}
		
		public bool PollSelectedGroupAsync() {
			lock (SyncRoot) {
				if (selectedGroup != null) {
					selectedGroup.PollAsync();
					return true;
				}
			}
			return false;
		}

		public bool TakeOffline(string groupName, string resourceName) {
			if (AlwaysOnline)
				return false;
			lock (SyncRoot) {
				InformedGroup ig;
				if (!groups.TryGetValue(groupName, out ig))
					return false;
				InformedResource ir;
				if (!ig.Resources.TryGetValue(resourceName, out ir))
					return false;
				ir.GoOffline();
				return true;
			}
		}

		public bool TakeOffline(IResourceConfig creds) {
			return TakeOffline((g, c) => creds == c || Equals(creds, c));
		}

		protected bool TakeOffline(Func<string, IResourceConfig, bool> predicate) {
			lock (SyncRoot) {
				foreach (var ig in groups.Values) {
					var resources = ig?.Resources;
					if (resources != null) {
						foreach (var ir in resources.Values) {
							if (predicate(ig.GroupName, ir.Resource)) {
								ir.GoOffline();
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		public bool? IsFeatureEnabled(string name, bool? defaultEnabled)
		{
			FeatureConfig feature = null;
			var group = this.selectedGroup;
			if (group?.CombinedFeatures == null) {
				defaultFeatures.TryGetValue(name, out feature);
			} else {
				group.CombinedFeatures.TryGetValue(name, out feature);
			}
			if (feature == null)
				return defaultEnabled;
			return feature.Enabled;
		}

		public void RegisterPollHandler<T>([NotNull] ConfigPollHandler<T> pollHandler) where T : IResourceConfig
		{
			lock (SyncRoot)
				DoRegisterPollHandler(pollHandler);
		}

		private void DoRegisterPollHandler<T>([NotNull] ConfigPollHandler<T> pollHandler)
				where T : IResourceConfig
			=> pollHandlers[typeof(T)] = (c => pollHandler((T)c));

		/// <summary>
		/// Scan all matching classes implementing methods with conditions public static ResourcePollResult Poll(T) 
		/// </summary>
		public void AutoRegisterPollHandlers([CanBeNull] Type baseType, params Type[] assemblyTypes)
		{
			if (baseType == null) baseType = typeof(object);
			if (assemblyTypes == null || assemblyTypes.Length == 0)
				assemblyTypes = new[] {baseType};
			else if (!assemblyTypes.Contains(baseType)) {
				var newArr = new Type[assemblyTypes.Length + 1];
				for (var i = 0; i < assemblyTypes.Length; i++)
					newArr[i] = assemblyTypes[i];
				newArr[assemblyTypes.Length] = baseType;
				assemblyTypes = newArr;
			}
			var scanLocations = new HashSet<Assembly>();
			foreach (var t in assemblyTypes)
				scanLocations.Add(t.Assembly);
			var pollHandlers = new Dictionary<Type, PollHandler>();
			foreach (var implClass in ReflectionUtils.GetAllSubclasses(baseType, true, null, scanLocations.ToArray())) {
				if (implClass.IsInterface)
					continue;

				MethodInfo method = implClass.GetMethod("Poll", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Static |BindingFlags.DeclaredOnly );
				var paramType = GetPollMethodParameterType(method);
				if (paramType == null) {
					method = null;
				} else if (pollHandlers.ContainsKey(paramType)) {
					continue;
				}
				if (method == null) {
					foreach (var m in implClass.GetMethods(BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic)) {
						paramType = GetPollMethodParameterType(m);
						if (paramType != null) {
							method = m;
							break;
						}
					}
				}

				if (method != null) {
					var paramExpr = System.Linq.Expressions.Expression.Parameter(typeof(IResourceConfig), "conf");
					var handler = System.Linq.Expressions.Expression.Lambda<PollHandler>(
						System.Linq.Expressions.Expression.Call(method, System.Linq.Expressions.Expression.Convert(paramExpr, paramType)),
						paramExpr).Compile();
					pollHandlers[paramType] = handler;
				}
			}
			lock (SyncRoot) {
				var allHandlers = new Dictionary<Type, PollHandler>();
				allHandlers.AddRange(this.pollHandlers);
				foreach (var kv in pollHandlers) {
					if (!allHandlers.ContainsKey(kv.Key))
						allHandlers[kv.Key] = kv.Value;
				}
				this.pollHandlers = allHandlers;
			}
		}


		public PollHandler GetPollHandler(Type resourceType) {
			PollHandler getter;
			if (!this.pollHandlers.TryGetValue(resourceType, out getter))
				return null;
			return getter;
		}

		protected bool AnyRegisteredConnections<T>() {
			#if DEBUG
			if (this.pollHandlers.Count == 0)
				throw new Exception("No DB/API credential pollers registered");
			#endif
			lock (SyncRoot) {
				if (this.groups == null)
					return false;
				foreach (var ig in this.groups.Values) {
					if (ig.Resources != null) {
						foreach (var ir in ig.Resources.Values) {
							if (ir.Resource.GetType() == typeof(T))
								return true;
						}
					}
				}
				return false;
			}
		}

		private static Type GetPollMethodParameterType(MethodInfo method) {
			if (method == null || method.ReturnType != typeof(ResourcePollResult))
				return null;
			var pars = method.GetParameters();
			if (pars.Length != 1) return null;
			var paramType = pars[0].ParameterType;
			if (!typeof(IResourceConfig).IsAssignableFrom(paramType))
				return null;
			return paramType;
		}

		private ConnectionGroupStatus CreateConnectionGroupStatus(InformedGroup ig)
		{
			var conMap = new ArrayListDictionary<string, ConnectionStatus>(ig.Resources.Count);
			foreach (var kvp in ig.Resources) {
				conMap.Add(kvp.Key, CreateConnectionStatus(kvp.Value));
			}
			var selectedConMap = new ArrayListDictionary<Type, ConnectionStatus>(
				ig.FastResources
					.Select(kvp => new {kvp, r = kvp.Value.Resource})
					.Where(a => a.r != null && a.r.IsOnline)
					.Select(a => new KeyValuePair<Type, ConnectionStatus>(a.kvp.Key, CreateConnectionStatus(a.r))));
			long? latencyMillis = null;
			if (this.ActiveLatencyResourceTypes != null) {
				foreach (var resType in this.ActiveLatencyResourceTypes) {
					latencyMillis = selectedConMap.Values
						.Where(c => c.ConnectionType == resType && c.LatencyMillis != null)
						.Select(c => c.LatencyMillis)
						.FirstOrDefault();
					if (latencyMillis != null)
						break;
				}
			}
			return new ConnectionGroupStatus(ig.GroupName, ig.Description, conMap, selectedConMap, latencyMillis);
		}

		private ConnectionStatus CreateConnectionStatus(InformedResource ir) {
			var type = ir.Resource.GetType();
			var typeCode = this.ResolveTypeCode(ir.Resource) ?? type.Name;
			return new ConnectionStatus(typeCode, type, ir.Name,
				ir.LastPollResult.LatencyMillis, ir.LastPollResult.IsOnline,
				ir.Enabled,
				ir.IsOnline ? null : ir.LastPollResult.Exception,
				ir.LastPollResult.Warning);
		}

		public void LoadConfig([CanBeNull] ResourceConfigFile file, ResourceConfigPrefs newPrefs = null, bool append = false) {
			lock (SyncRoot) {
				this.ConfigFile = file;
				if (file != null)
					this.PollIntervalMinutes = file.PollIntervalMinutes;
				if (!append) {
					this.configGroups.Clear();
					this.defaultFeatures.Clear();
				}
				if (file?.DefaultFeatures != null) {
					foreach (var feature in file?.DefaultFeatures) {
						this.defaultFeatures[feature.Name] = feature;
					}
				}
				bool anyChanges = false;
				if (newPrefs != null) {
					anyChanges = true;
					this.prefs = newPrefs;
				}
				if (file?.Groups != null) {
					anyChanges = true;
					foreach (var group in file.Groups) {
						if (string.IsNullOrEmpty(group.Name)) throw new FormatException("Group name may not be null");
						if (this.configGroups.ContainsKey(group.Name)) {
							throw new FormatException("Duplicate group name: \"" + group.Name + "\"");
						}
						this.configGroups.Add(group.Name, group);
					}
				}

				if (anyChanges)
					RebuildConfig();

				this.configLoaded = true;
				StartOrStopPolling();
				System.Threading.Monitor.PulseAll( SyncRoot ); // notify Get method, awaiting first poll result
			}
		}

		private void StartOrStopPolling () {
			if (PollIntervalMinutes > 0) {
				var intervalMillis = (long)TimeSpan.FromMinutes(PollIntervalMinutes).TotalMilliseconds;
				if (this.pollTimer == null) {
					this.pollTimer = new QualaraTimer(intervalMillis, "ConnectionGroupManager.Poll");
					this.pollTimer.Elapsed += pollTimer_Elapsed;
				} else {
					this.pollTimer.Interval = intervalMillis;
				}
				this.pollTimer.Start();
			}
			else {
				this.pollTimer?.Stop();
			}
		}

		void pollTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			selectedGroup?.PollAsync();
		}

		private void RebuildConfig()
		{
			DisposeGroups();
			this.groups.Clear();
			foreach (var kvp in configGroups) {
				ResourceGroupPref groupPref = null;
				prefs?.GroupPreferences?.TryGetValue(kvp.Key, out groupPref);

				var group = new InformedGroup(kvp.Value, this.defaultFeatures) {
					OnLatencyChanged = ForwardActiveLatencyChanged
				};

				foreach (var conCreds in kvp.Value.Connections) {
					if (string.IsNullOrEmpty(conCreds.Name))
						throw new FormatException("Resource config name may not be null");

					ResourcePref conPrefs = null;
					groupPref?.ResourceConfigPrefs?.TryGetValue(conCreds.Name, out conPrefs);

					group.Add(conCreds, GetPollHandler(conCreds.GetType()),
						conCreds.TimeoutMillis == 0 ? TimeoutMillis : conCreds.TimeoutMillis,
						conPrefs?.Enabled ?? true
						);
				}
				groups[kvp.Key] = group;
				group.PollAsync();
			}
			var selectedGroupName = this.prefs?.SelectedGroupName;
			if (selectedGroupName == null || !this.groups.TryGetValue(selectedGroupName, out this.selectedGroup))
				this.selectedGroup = this.groups.Values.FirstOrDefault();

			OnActiveLatencyChanged();
		}

		private void ForwardActiveLatencyChanged(
			[NotNull] InformedGroup ig, [NotNull] InformedResource ir)
		{
			OnActiveLatencyChanged();
		}

		private void DisposeGroups() {
			if (this.groups != null) {
				foreach (var group in this.groups.Values) {
					group.Dispose();
				}
			}
		}
		#endregion

		public void Dispose() {
			lock (SyncRoot) {
				DisposeGroups();
				this.groups?.Clear();
				this.configLoaded = true;
				System.Threading.Monitor.PulseAll(SyncRoot);
			}
			this.pollTimer?.Dispose();
		}

		public ConnectionGroupManager() {
			AlwaysOnline = false;
			this.pollHandlers = new Dictionary<Type, PollHandler>();
			this.prefs = new ResourceConfigPrefs();
			this.selectedGroup = null;
			this.groups = new Dictionary<string, InformedGroup>();
			this.configGroups = new Dictionary<string, ResourceConfigGroup>();
			this.defaultFeatures = new Dictionary<string, FeatureConfig>();
			this.FastLatencyMillis = 75;
			this.AcceptableLatencyMillis = 800;
			this.TimeoutMillis = 60000;
			this.PoolSize = 50;
			this.ActiveLatencyResourceTypes = new[] {
				typeof(ApiResourceConfig),
				typeof(DbResourceConfig)
			};
			this.configLoaded = false;
		}

		protected virtual void OnActiveLatencyChanged() {
			ActiveLatencyChanged?.Invoke(this, new EventArgs());
		}

		protected virtual void OnSelectedGroupChanged() {
			SelectedGroupChanged?.Invoke(this, EventArgs.Empty);
		}

		#region IDbCredentialsManager members

		public IEnumerable<IResourceConfig> GetAllResourceConfigs() {
			return configGroups.SelectMany(configGroup => configGroup.Value.Connections);
		}
		public ConnectionCredentials GetDbConnectionCredentials( string key, bool readOnly )
		{
			var conf = Get<DbResourceConfig>(readOnly);
			if (conf == null)
				return null;
			return new DbConnectionCredentials(conf.Name, conf.Name, conf.ConnectionString,
				conf.ProviderName ) {
					AutoParallel = conf.AutoParallel,
					SlowLobFix = conf.SlowLobFix
				};
		}

		public int PoolSize { get; set; }

		#endregion

	}
}
