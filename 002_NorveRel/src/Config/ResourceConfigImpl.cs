/*
 * Base settings shared by the resource configs: name, description, read-only flag, weight, and a
 * timeout stored in milliseconds with a minutes view.
 */
using System;
using Qualara.Collections.Generic;
using NorveRel.Blast;
using NorveRel.Config;
using NorveRel.Search;
using JetBrains.Annotations;
using log4net;

namespace NorveRel.Config {
	public abstract class ResourceConfigImpl : IResourceConfig
    {
        public string Name { get; set; }

        public string Description { get; set; }
        public bool ReadOnly { get; set; }

        public int TimeoutMillis { get; set; }

        /// <summary>
        /// Rounds to whole minutes, so 150000 ms reads as 2 because 2.5 rounds to even. Setting 10
        /// stores 600000.
        /// </summary>
        [UsedImplicitly]
        public int TimeoutMinutes
        {
            get { return (int) Math.Round(TimeSpan.FromMilliseconds(TimeoutMillis).TotalMinutes); }
            set { TimeoutMillis = (int) TimeSpan.FromMinutes(value).TotalMilliseconds; }
        }

        public double Weight { get; set; }

        protected ResourceConfigImpl() {
            ReadOnly = true;
            TimeoutMillis = 900000; //15 minutes
            Weight = 1d;
        }
    }
}
