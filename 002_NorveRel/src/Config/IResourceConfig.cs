using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace NorveRel.Config {
    /// <summary>
    /// Should provide a declarative way to parse a configuration from different forms into a list of ResourceConfigGroups, which store ResourceConfigModel objects
    /// </summary>
    public interface IConfigFileLoader {
        /// <summary>
        /// ConfigFile is CanBeNull, so readers must handle a loader with no file set.
        /// </summary>
        [CanBeNull]
        ResourceConfigFile ConfigFile { get; set; }
    }

    /// <summary>
    /// An interface to provide up to the minute connection status data
    /// </summary>
    public interface IConnectionStatusProvider {
        /// <summary>
        /// Get the list of active connections
        /// </summary>
        IList<ConnectionStatus> ActiveConnections { get; }

        /// <summary>
        /// A connection latency has been updated
        /// </summary>
        event EventHandler ActiveLatencyChanged;
    }

    /// <summary>
    /// A poll, used to access and display a resource's status information
    /// </summary>
    /// <param name="pollable"></param>
    public delegate ResourcePollResult PollHandler(IResourceConfig pollable);

    /// <summary>
    /// ConfigPollHandler below is contravariant in T, so a handler accepting IResourceConfig
    /// converts to ConfigPollHandler of any derived config type.
    /// </summary>
    public delegate bool ReadAppConfigHandler(ResourceConfigFile file, ResourceConfigGroup group);


    /// <summary>
    /// Provides access to the information about a single resource
    /// </summary>
    public interface IResourceConfig {
        /// <summary>
        /// Name which distinguishes it from other resources
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Longer description of the resource
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Is the resource readonly (e.g. can't write back to the file)? We should treat it differently - e.g. don't allow ticking it off.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// How long to wait before declaring a timeout?
        /// </summary>
        int TimeoutMillis { get; }

        /// <summary>
        /// This interface gives no range for Weight.
        /// </summary>
        double Weight { get; }
    }

    /// <summary>
    /// Provides values which are relevant to any resource that can be configured to use network resources
    /// </summary>
    public interface IWebResourceConfig {
        
        /// <summary>
        /// The target URL for the resource
        /// </summary>
        string Url { get; }

        /// <summary>
        /// The username (if any) for the resource's authentication
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// The password (if any) for the resource's authentication
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Whether to use windows authentication for the resource
        /// </summary>
        bool UseWindowsAuthentication { get; }
    }

    /// <summary>
    /// Provides a polling method to be used by the manager to update the status of a resource
    /// </summary>
    /// <typeparam name="T">The type which can be polled</typeparam>
    /// <param name="config">An instance of T</param>
    /// <returns>The (updated) result of pol</returns>
    public delegate ResourcePollResult ConfigPollHandler<in T>(T config)
        where T : IResourceConfig;
}
