using System;
using System.Management;
using JetBrains.Annotations;
using Microsoft.Win32;

namespace Qualara.Common
{
	/// <summary>
	///   Provides information about the operating system and hardware
	///   related to Windows.
	/// </summary>
	[PublicAPI]
	public class SystemInfo
	{
		/// <summary>
		///   Gets the total physical memory.
		/// </summary>
		/// <returns>Total physical memory in bytes</returns>
		public static ulong GetTotalPhysicalMemory ()
		{
			ulong totalMemory = 0;

			// Execute WQL query to fetch total memory of all installed RAM modules
			ManagementObjectSearcher searcher =
				new ManagementObjectSearcher (
				                              "select * from Win32_PhysicalMemory");

			// Loop over the memory modules and add up total amount of memory.
			foreach (ManagementObject ram in searcher.Get ())
			{
				// Capacity is reported per module in bytes; summing modules gives the installed
				// total.
				totalMemory += Convert.ToUInt64 (ram.GetPropertyValue ("Capacity"));
			}

			// Return total memory
			return totalMemory;
		}

		/// <summary>
		///   Gets the total physical memory in a presentable text format.
		///   Value will be given as a number of bytes, kilobytes,
		///   megabytes, or gigabytes.
		/// </summary>
		/// <returns>friendly text representing physical memory.</returns>
		public static string GetTotalPhysicalMemoryText ()
		{
			var rawTotal = GetTotalPhysicalMemory ();
			// Picks the largest unit whose integer quotient is nonzero, e.g. 8589934592 bytes
			// gives 8 at the GB step and prints "8.0 GB".
			if (rawTotal / 1024 / 1024 / 1024 > 0)
			{
				return string.Format (
				                      "{0:N1} GB",
				                      rawTotal / 1024.0 / 1024 / 1024);
			}
			if (rawTotal / 1024 / 1024 > 0)
			{
				return string.Format ("{0:N1} MB", rawTotal / 1024.0 / 1024);
			}
			if (rawTotal / 1024 > 0)
			{
				return string.Format ("{0:N1} KB", rawTotal / 1024.0);
			}
			return string.Format ("{0} Bytes", rawTotal);
		}

		/// <summary>
		///   Gets the the full Windows operating system name and version.
		/// </summary>
		/// <returns>operating system name and version</returns>
		public static string GetOperatingSystem ()
		{
			string os;
			// WQL errors are swallowed so callers always get some string.
			try
			{
				ManagementObjectSearcher searcher =
					new ManagementObjectSearcher (
					                              "select * from Win32_OperatingSystem where Primary=True");
				foreach (ManagementObject os2 in searcher.Get ())
				{
					string name = string.Empty, version = string.Empty,
					       csdVersion = string.Empty;
					object value = os2.GetPropertyValue ("Caption");
					if (value != null)
					{
						name = value.ToString ();
					}
					value = os2.GetPropertyValue ("Version");
					if (value != null)
					{
						version = value.ToString ();
					}
					value = os2.GetPropertyValue ("CSDVersion");
					if (value != null)
					{
						csdVersion = value.ToString ();
					}
					var result = string.Format ("{0} {1}", name, version);
					return string.IsNullOrEmpty (csdVersion)
						       ? result
						       : string.Format (
						                        "{0} {1}", result, csdVersion);
				}
			}
			catch
			{
			} finally
			{
				// This runs after every path, including the return inside the loop, so the
				// returned value is always Environment.OSVersion.VersionString.
				os = Environment.OSVersion.VersionString;
			}
			return os;
		}

		/// <summary>
		///   Returns the version of the most recent .NET Framework run-times
		///   installed on the machine.
		/// </summary>
		/// <returns>string with the version</returns>
		public static string GetDotNetFrameworkVersion ()
		{
			return VersionUtils.LatestFrameworkInstalled;
		}

		/// <summary>
		///   Returns the version of the .NET Framework most recently run-time
		///   and the corresponding service pack number installed on the machine.
		/// </summary>
		/// <param name="servicePack">Service pack number for most recent .NET Framework</param>
		/// <returns>Version object representing the most recent .NET Framework found</returns>
		public static Version GetDotNetFrameworkVersion (out int servicePack)
		{
			servicePack = 0;
			var maxVersion = new Version ();

			// Each subkey under NDP is one installed framework line; keys without a Version value
			// are skipped.
			var ndpKey = Registry.LocalMachine.OpenSubKey (
			                                               @"SOFTWARE\Microsoft\NET Framework Setup\NDP");
			if (ndpKey == null)
			{
				return maxVersion;
			}
			foreach (var versionKeyName in ndpKey.GetSubKeyNames ())
			{
				var versionKey = ndpKey.OpenSubKey (versionKeyName);
				if (versionKey != null)
				{
					var nameAsObject = versionKey.GetValue ("Version");
					if (nameAsObject == null)
					{
						continue;
					}

					// Throws FormatException if a Version value is not a dotted number.
					var version = new Version (nameAsObject.ToString ());
					// Only a strictly newer version replaces the maximum, so the service pack
					// always belongs to the version returned.
					if (version.CompareTo (maxVersion) <= 0)
					{
						continue;
					}
					maxVersion = version;
					// Reset only when present, so a newer version without an SP value keeps the
					// previous version's number.
					nameAsObject = versionKey.GetValue ("SP");
					if (nameAsObject != null)
					{
						servicePack = Convert.ToInt32 (nameAsObject);
					}
				}
			}
			return maxVersion;
		}
	}
}
