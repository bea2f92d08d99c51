using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Qualara.Collections.Generic;
using Qualara.GUI;

namespace Garvanor.Files
{
	/// <summary>
	/// Wrapper for File Events.  This class allows us to hold onto <see cref="EventHandler"/>
	/// as a <see cref="WeakReference"/> so that we do not have memory leaks when
	/// the files happen to have a longer life than the display controls.
	/// </summary>
	class FileEventWrapper
	{
		/// <summary>
		/// Mapping of EventHandler to the EventHandler that actually gets called.
		/// We need this because the EventHandler that gets called is a WeakEventHandler.
		/// We must keep track of this so that we can pass the proper actual EventHandler
		/// back to <see cref="ExternalFileManager"/>.  This way the eventhandler
		/// can be unregistered properly.  The mappings are kept per handler target, held
		/// weakly, so the actual EventHandler does not keep its target alive.
		/// </summary>
		private readonly ConditionalWeakTable<object, Dictionary<EventHandler<FileRecordEventArgs>, EventHandler<FileRecordEventArgs>>> handlers;

		public FileEventWrapper()
		{
			handlers = new ConditionalWeakTable<object, Dictionary<EventHandler<FileRecordEventArgs>, EventHandler<FileRecordEventArgs>>>();
		}

		/// <summary>
		/// Event that gets fired when records change.
		/// </summary>
		private event EventHandler<FileRecordEventArgs>	recordsChanged;

		/// <summary>
		/// Subscriber to the Event.
		/// </summary>
		public event EventHandler<FileRecordEventArgs> RecordsChanged
		{
			add
			{
				// The weak wrapper removes itself from recordsChanged once its target is
				// collected, so a subscriber is not kept alive by a file that lives longer.
				var weakHandler = value.MakeWeak(eh => { recordsChanged -= eh; });

				recordsChanged += weakHandler;

				// Store the weak handler mapped to the actual handler.
				handlers.GetOrCreateValue(value.Target)[value] = weakHandler;
			}
			remove
			{
				Dictionary<EventHandler<FileRecordEventArgs>, EventHandler<FileRecordEventArgs>> targetHandlers;
				EventHandler<FileRecordEventArgs> weakHandler;
				// If actual handler is located in the dictionary, unregister the weak handler.
				if(handlers.TryGetValue(value.Target, out targetHandlers) && targetHandlers.TryGetValue(value, out weakHandler))
				{
					recordsChanged -= weakHandler;
					targetHandlers.Remove(value);
				}
			}
		}


		/// <summary>
		/// Calls the Event for subscribed handlers.
		/// </summary>
		/// <param name="e">Event Args for this event.</param>
		internal virtual void OnRecordsChanged(FileRecordEventArgs e)
		{
			// Copied to a local so a concurrent unsubscribe cannot null the field between the
			// check and the call.
			EventHandler<FileRecordEventArgs> handler = recordsChanged;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// Useful to let this object die when we're done with
		/// any eventhandlers.
		/// </summary>
		public bool IsAlive
		{
			// False once every handler has been removed or has removed itself.
			get { return recordsChanged != null; }
		}
	}
}
