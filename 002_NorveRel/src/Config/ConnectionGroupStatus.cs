/*
 * Carries a snapshot of one connection group for display: its name and description, statuses keyed
 * by connection name, active statuses keyed by connection type, and an optional active latency.
 * Equality and hashing use only the group name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using JetBrains.Annotations;

namespace NorveRel.Config
{
	public struct ConnectionGroupStatus : IEquatable<ConnectionGroupStatus>
	{
		public string GroupName { get; set; }
		[CanBeNull] public string Description { get; set; }
		public IDictionary<string, ConnectionStatus> Connections { get; }
		public IDictionary<Type, ConnectionStatus> ActiveConnections { get; }
		public long? ActiveLatencyMillis { get; }

		public ConnectionGroupStatus(string groupName, string description, 
			IDictionary<string, ConnectionStatus> connections,
			IDictionary<Type, ConnectionStatus> activeConnections,
			long? activeLatencyMillis) {
			GroupName = groupName;
			Description = description;
			// Null dictionaries become empty ones, so readers can enumerate Connections and
			// ActiveConnections without null checks.
			Connections = connections ?? new ArrayListDictionary<string, ConnectionStatus>();
			ActiveConnections = activeConnections ?? new ArrayListDictionary<Type, ConnectionStatus>();
			ActiveLatencyMillis = activeLatencyMillis;
		}

		public override string ToString() {
			return GroupName;
		}

		/// <summary>
		/// Two snapshots of the same group with different latencies or connections compare equal.
		/// </summary>
		public bool Equals( ConnectionGroupStatus other ) {
			return string.Equals(this.GroupName, other.GroupName);
		}

		public override bool Equals( object obj ) {
			if (ReferenceEquals(null, obj)) return false;
			return obj is ConnectionGroupStatus && Equals((ConnectionGroupStatus) obj);
		}

		public override int GetHashCode() {
			return GroupName?.GetHashCode() ?? 0;
		}
	}
}
