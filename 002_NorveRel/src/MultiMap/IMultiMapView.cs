namespace NorveRel.MultiMap {
	/// <summary>
	/// This interface defines the minimum requirements of a View object that displays data from a MultiMapController and interacts with it to affect the data management and display.
	/// </summary>
	/// <remarks>
	/// A MultiMapView can be instantiated without a MultiMapController, except the most elementary UI operations because there will be no MultiMapController object to synchronize with.  MultiMapController provides the methods that handle long-running tasks, such as changing the datasets represented or memory/time-intensive rendering.
	/// </remarks>
	public interface IMultiMapView {
		/// <summary>
		/// Gets or sets the controller that this view is synchronized with.  Setting the controller will trigger a full update of the view by synchronizing it.
		/// </summary>
		IMultiMapControllerBase ParentController { get; set; }
		/// <summary>
		/// Identifies the view. It is read-only and is not part of the synchronization contract.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// The change types that this view is able to process.
		/// </summary>
		/// <seealso cref="MultiMapUpdate"/>
		MultiMapUpdate SupportedUpdates { get; }

		/// <summary>
		/// Updates the data displayed on the graph from the data in the associated MultiMapController.  Attempts to do so by optimizing it depending on the provided option flags.  The optimization must only be used as a hint, and for the purpose of avoiding delays,  The view should not be permanently changed by a synchronization with a different option flags or no option flags.
		/// </summary>
		/// <param name="updates">The types of features that have been updated since the last synchronization. The view will ignore synchronization requests containing property categories it doesn't support.</param>
		void Update(MultiMapUpdate updates);
	}

}
