/*
 * Holds one connection's status as a bindable row that raises PropertyChanged when a settable
 * value actually changes. Values come from the constructor arguments or from a ConnectionStatus.
 * Each setter compares with Equals first, so assigning the same value raises no event. Latency is
 * tied to IsOnline and is cleared while the row is offline.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Qualara.Common;

using NorveRel.Config;

namespace Garvanor.Controls.Db {
	class ConnectionStatusRow : INotifyPropertyChanged {
		public string Name { get; private set; }
		private bool _isOnline;
		public bool IsOnline {
			get { return _isOnline; }
			set {
				if (!Equals(_isOnline, value)) {
					_isOnline = value;
					OnPropertyChanged();
				}
			}
		}
		private bool _enabled;
		public bool Enabled {
			get { return _enabled; }
			set {
				if (!Equals(_enabled, value)) {
					_enabled = value;
					OnPropertyChanged();
				}
			}
		}
		public string TypeCode { get; private set; }

		public long? _latency;
		public long? Latency {
			get { return _latency; }
			set {
				// Any latency assigned while offline is stored as null, but changing IsOnline
				// later does not clear or restore an existing latency.
				if (!_isOnline) {
					value = null;
				}
				if (!Equals(_latency, value)) {
					_latency = value;
					OnPropertyChanged();
				}
			}
		}
		public string LatencyBars {
			get {
				return null;
			}
			private set {
			}
		}
		public string ErrorName { get; private set; }
		private string _warning;
		public string Warning {
			get { return _warning; }
			set {
				if (!Equals(_warning, value)) {
					_warning = value;
					OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// A non-empty error name takes precedence, so with both an error and a warning set only
		/// the error name is shown.
		/// </summary>
		public string Message => !string.IsNullOrEmpty(ErrorName) ? ErrorName : Warning;
		public Exception _error;
		public Exception Error {
			get { return _error; }
			set {
				if (!Equals(_error, value)) {
					_error = value;
					// ErrorName has a private setter, so its change notification is raised here by
					// name.
					ErrorName = value?.GetShortExceptionName();
					OnPropertyChanged();
					OnPropertyChanged(nameof(ErrorName));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public ConnectionStatusRow(string name, bool isOnline, bool enabled, string typeCode, 
				long? latency, Exception exception, string warning) {
			Name = name;
			_isOnline = isOnline;
			_enabled = enabled;
			TypeCode = typeCode;
			// This applies the same offline rule as the Latency setter, but writes the field
			// directly.
			_latency = isOnline ? latency : null;
			Error = exception;
			ErrorName = exception?.GetShortExceptionName();
			Warning = warning;
		}
		public ConnectionStatusRow(ConnectionStatus cs) :
			this(cs.Name, cs.IsOnline, cs.Enabled, cs.TypeCode, cs.LatencyMillis, cs.Error, cs.Warning) { }
	}
}
