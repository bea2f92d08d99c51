using Qualara.Exceptions;
using System;
using System.Threading;

namespace Qualara.Threading
{
	/// <summary>
	/// Instances of this class represent a lock on a ReaderWriterLockSlim object (the mode property will be
	/// one of Mode.READ, Mode.WRITE or Mode.UPGRADE).
	/// The lock is released when the class is disposed (i.e. manually by calling Dispose, or at the next 
	/// garbage collection).
	/// </summary>
	public sealed class Locker : IDisposable
	{
		internal enum Mode { READ, WRITE, UPGRADE };

		private bool isDisposed;
		private readonly Mode mode;
		private readonly string lockName;
		private readonly ReaderWriterLockSlim rwLock;

		/// <summary>
		/// Locks a ReaderWriterLockSlim in the specified mode.
		/// </summary>
		/// <param name="rwLock">The lock object.</param>
		/// <param name="mode">One of Mode.WRITE, Mode.READ or Mode.UPGRADE.</param>
		internal Locker(ReaderWriterLockSlim rwLock, Mode mode, string lockName = "unnamed")
		{
			this.rwLock = rwLock;
			this.mode = mode;
			this.lockName = lockName;
			isDisposed = false;
		}

		/// <summary>
		/// Releases the lock represented by this instance.
		/// </summary>
		public void Dispose()
		{
			if (this.isDisposed)
			{
				return;
			}
			// The flag is set before releasing, so a release that throws is never attempted again
			// by a later Dispose or by the finalizer.
			this.isDisposed = true;

			try
			{
				switch (mode)
				{
					case Mode.READ:
						this.rwLock.ExitReadLock();
						break;
					case Mode.WRITE:
						this.rwLock.ExitWriteLock();
						break;
					case Mode.UPGRADE:
						this.rwLock.ExitUpgradeableReadLock();
						break;
					default:
						// This exception is caught by the handler below and only logged, like a
						// failed release.
						throw new QualaraProgrammerException("Unknown mode " + mode.ToString());
				}
			}
			catch (Exception xx)
			{
				// Releasing a lock can fail, e.g. when the lock is not held by the releasing thread.
				// Such failures are logged instead of being raised.
				ThreadingExtensions.LOG.Warn($"Error releasing lock {lockName} in mode {mode.ToString().ToLowerInvariant()}: {xx}");
			}
		}

		/// <summary>
		/// Releases the lock if the lock is not already disposed.
		/// </summary>
		~Locker()
		{
			// Runs on the finalizer thread, so releasing a lock held by another thread fails here
			// and is logged as a warning.
			this.Dispose();
		}
	}
}
