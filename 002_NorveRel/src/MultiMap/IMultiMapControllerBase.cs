using System;
using Qualara.Statistics.Clustering;
using Qualara.Threading;
using NorveRel.Orth;

namespace NorveRel.MultiMap {

    /// <summary>
    /// Provides the base functionality for controlling a multiple map chart view
    /// </summary>
    public interface IMultiMapControllerBase {
        /// <summary>
        /// Add the view to this controller, and the controller to the view indicating that they are paired.  A synchronization call will be sent to the view as soon as the controller is added.
        /// </summary>
        /// <param name="view">The view control representing the multi-line view to add</param>
        /// <returns><code>true</code> if the view was added, <code>false</code> if the view was already added to this controller.</returns>
        bool AddView(IMultiMapView view);
        /// <summary>
        /// Removes the view from this controller, and the controller from the view indicating that they are no longer paired.  After removing the view, no guarantees are made about the subsequent synchronization of the view remaining accurate.
        /// </summary>
        /// <param name="view">The view control representing the multi-line view to remove.</param>
        /// <returns><code>true</code> if the view was removed, <code>false</code> if the view was not added to the controller.</returns>
        bool RemoveView(IMultiMapView view);
        /// <summary>
        /// Gets an object showing the progress of long running operations, if any are executing. May be used to update a progress indicator bar.
        /// </summary>
        ProgressInfo Progress { get; }
        /// <summary>
        /// Returns whether the controller is currently busy (executing some long running operation, such as a database query or data processing which prohibits new data-changing operations).  If the controller is busy, a new call to a data-changing method may return with the operation deferred or denied.  Consumers should not depend on the existence of these exceptions, and should subscribe to the Error property with the UpdateErrors function.
        /// </summary>
        bool Busy { get; }

        /// <summary>
        /// Just like Javascript, MultiMapController catches all exceptions and logs them, and then queues the exception to be handled by a consumer view at the next Synchronize call. Each call to Synchronize only returns one exception, so for reasonable behavior, you should always Dequeue the exceptions until LastError returns NULL.
        /// </summary>
        Exception LastError { get; }
        /// <summary>
        /// Removes the last Error in the exception queue.  Is called automatically
        /// </summary>
        void ClearError();

        /// <summary>
        /// Gets or sets the clustering algorithm and parameters for grouping and displaying connectors between tracks
        /// </summary>
        ConnectorClusteringOptions ClusteringOptions { get; set; }

        /// <summary>
        /// Toggling this is reported through the Ribbons update flag.
        /// </summary>
        bool EnableRibbons { get; set; }

        /// <summary>
        /// Changing this is reported through the PinnedRibbons update flag.
        /// </summary>
        RibbonHighlight PinnedRibbon { get; set; }

        /// <summary>
        /// The bool return follows AddView and RemoveView, where it tells whether anything changed.
        /// </summary>
        bool SetInverted(IVarietyLine line, bool inverted);
    }

    /// <summary>
    /// Configuration that controls which tracks count as lines and how legacy orthologs are
    /// included.
    /// </summary>
    public interface IMultiMapControllerConfig {

        /// <summary>
        /// Gets or sets the list of track names that are to be treated as Lines, overriding sort order specified at the LobCategory.
        /// </summary>
        System.Collections.Generic.ICollection<string> LineTrackNames { get; set; }

        /// <summary>
        /// Gets or sets the list of organism names that are considered lines
        /// </summary>
        System.Collections.Generic.ICollection<string> LineOrganismNames { get; set; }

        /// <summary>
        /// Gets or sets whether controller is to use only legacy orthologs
        /// </summary>
        bool OnlyLegacyOrthologs { get; set; }

        /// <summary>
        /// A separate flag from OnlyLegacyOrthologs, so both can be set independently.
        /// </summary>
        bool AnyLegacyOrthologs { get; set; }

        /// <summary>
        /// Gets or sets whether controller is to use only legacy orthlobs
        /// </summary>
        bool OnlyLegacyOrthLobs { get; set; }
    }


}
