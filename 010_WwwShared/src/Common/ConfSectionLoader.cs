namespace WwwShared.Common {
    using ServiceStack.Logging;

    /// <summary>
    /// Base for lazily loaded configuration: derived classes override LoadConfig, and InitConfig
    /// runs it at most once per instance even with concurrent callers.
    /// </summary>
    public abstract class ConfSectionLoader {
        /// <summary>
        /// The logger for all configuration loaders.
        /// </summary>
        public ILog Logger { get; set; }

        private object locker = new object();

        /// <summary>
        /// Makes sure that the configuration is loaded, loads it.
        /// </summary>
        protected void InitConfig() {
            // Fast path without the lock; once configLoaded is set, later callers skip locking
            // entirely.
            if (configLoaded) {
                return;
            }

            lock (locker) {
                // Checked again under the lock because another thread may have finished loading
                // while this one waited.
                if (configLoaded) {
                    return;
                }

                LoadConfig();
                // Set only after LoadConfig returns, so if LoadConfig throws the flag stays false
                // and the next call retries the load.
                configLoaded = true;
            }
        }

        private bool configLoaded;

        /// <summary>
        /// The method will be called once and configuration loaded
        /// </summary>
        protected virtual void LoadConfig() {
        }

        /// <summary>
        ///   Gets a value indicating whether the plugin is enabled. If it is not loaded, it will load the settings.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the plugin is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled {
            get {
                // Reading Enabled triggers loading, so _enabled holds what LoadConfig set rather
                // than its default false.
                InitConfig();
                return _enabled;
            }
        }

        protected bool _enabled;
    }
}
