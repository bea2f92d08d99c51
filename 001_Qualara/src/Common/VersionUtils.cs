/*
 * Reports installed .NET Framework versions by reading the NDP setup keys under
 * HKEY_LOCAL_MACHINE. GetVersionFromRegistry walks each key whose name starts with "v", and its
 * subkeys, appending name, version and service-pack text. Get45Or451FromRegistry reads the Release
 * value under v4\Full in the 32-bit view and maps it to a version label. LatestFrameworkInstalled
 * prefers that label and otherwise uses the last piece of the walked listing.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace Qualara.Common
{
	public static class VersionUtils
	{
		public static string InstalledFrameworkVersions
		{
			get { return GetVersionFromRegistry(); }
		}

		public static bool Is45Or451Installed
		{
			// This checks for the fallback text that DoCheckFor45DotVersion returns when Release
			// is below every threshold.
			get { return !Get45Or451FromRegistry().Contains("4.5 or later version detected"); }
		}

		public static string LatestFrameworkInstalled
		{
			get
			{
				if (Is45Or451Installed)
				{
					return Get45Or451FromRegistry();
				}
				return GetLatestFrameworkInstalled();
			}
		}


		private static string GetLatestFrameworkInstalled()
		{
			// Newlines are turned into '|' and the last '|'-separated piece is returned. An empty
			// listing yields an empty string.
			string[] versionLines = GetVersionFromRegistry().Replace("\n", "|").Split('|');
			return versionLines[versionLines.Length - 1];
		}

		private static string GetVersionFromRegistry()
		{
			StringBuilder sb = new StringBuilder();

			// OpenRemoteBaseKey with an empty machine name opens the local machine. Its registry
			// view follows the process bitness, unlike Get45Or451FromRegistry, which forces the
			// 32-bit view.
			using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
			{
				if (ndpKey != null)
				{
					foreach (string versionKeyName in ndpKey.GetSubKeyNames())
					{
						if (versionKeyName.StartsWith("v"))
						{
							RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
							if (versionKey != null)
							{
								// Missing values default to empty strings, and the branches below
								// test for that.
								string version = (string)versionKey.GetValue("Version", "");
								string spValue = versionKey.GetValue("SP", "").ToString();
								string installValue = versionKey.GetValue("Install", "").ToString();

								// A key without an Install value is printed to the console, not
								// added to the returned text.
								if (installValue == "")
								{
									Console.WriteLine(versionKeyName + "  " + version);
								}
								else if ((spValue != "") && (installValue == "1"))
								{
									sb.Append((versionKeyName + "  " + version + "  SP" + spValue));
								}

								// A key with its own Version value is finished here. Keys without
								// one are described through their subkeys.
								if (version != "") continue;
								foreach (string subKeyName in versionKey.GetSubKeyNames())
								{
									RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
									if (subKey != null)
									{
										// spValue is refreshed only when the subkey has a Version
										// value; otherwise the parent key's SP text carries over
										// into the checks below.
										version = (string)subKey.GetValue("Version", "");
										if (version != "")
										{
											spValue = subKey.GetValue("SP", "").ToString();
										}

										installValue = subKey.GetValue("Install", "").ToString();
									}
									if (installValue == "")
									{
										sb.Append((versionKeyName + "  " + version));
									}
									else if ((spValue != "") && (installValue == "1"))
									{
										sb.Append("  " + subKeyName + "  " + version + "  SP" + spValue);
									}
									else if (installValue == "1")
									{
										sb.Append("  " + subKeyName + "  " + version);
									}
								}
							}
						}
					}
				}
			}

			return sb.ToString();
		}

		private static string Get45Or451FromRegistry()
		{
			using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
			{
				if (ndpKey != null)
				{
					// Convert.ToInt32 turns a missing Release value (null) into 0, which falls
					// through to the "No 4.5 or later" label.
					int releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));

					return "Version: " + CheckFor45DotVersion(releaseKey);
				}
				else
				{
					return "Unable to determine Framework Version";
				}
			}
		}

		private static string CheckFor45DotVersion(int releaseKey)
		{
			// The raw Release value is appended in brackets; for example, 394802 becomes "4.6.2
			// [394802]".
			return DoCheckFor45DotVersion(releaseKey) + " [" + releaseKey + "]";
		}

		private static string DoCheckFor45DotVersion(int releaseKey)
		{
			// Thresholds are tested from highest to lowest, so the first one the value reaches
			// decides the label. Labels shorter than five characters are padded with spaces.
			if (releaseKey >= 528040)
				return "4.8 or later";
			if (releaseKey >= 461808)
				return "4.7.2";
			if (releaseKey >= 461308)
				return "4.7.1";
			if (releaseKey >= 460798)
				return "4.7  ";
			if (releaseKey >= 394802)
				return "4.6.2";
			if (releaseKey >= 394254)
				return "4.6.1";
			if (releaseKey >= 393295)
				return "4.6  ";
			if (releaseKey >= 379893)
				return "4.5.2";
			if (releaseKey >= 378675)
				return "4.5.1";
			if (releaseKey >= 378389)
				return "4.5  ";
			return "No 4.5 or later version detected";
		}

	}
}
