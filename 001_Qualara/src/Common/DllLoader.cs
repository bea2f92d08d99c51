using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Qualara.Collections.Generic;

namespace Qualara.Common
{
	/// <summary>
	/// Loads native libraries from the path and list that match the bitness Is64BitOs reports.
	/// </summary>
	public class DllLoader
	{
		[DllImport("kernel32", SetLastError = true)]
		static extern IntPtr LoadLibrary(string lpFileName);

		public string RelativePath64 { get; set; }
		public string RelativePath32 { get; set; }

		public IList<string> Dlls32 { get; private set; }
		public IList<string> Dlls64 { get; private set; }

		private readonly object SyncRoot = new object();

		public DllLoader()
		{
			this.RelativePath64 = null;
			this.RelativePath32 = null;
			this.Dlls32 = new Collections.Generic.LinkedSet<string>();
			this.Dlls64 = new Collections.Generic.LinkedSet<string>();
		}

		public void AddDlls32(params string[] fileNames)
		{
			this.Dlls32.AddRange(fileNames);
		}

		public void AddDlls64(params string[] fileNames)
		{
			this.Dlls64.AddRange(fileNames);
		}

		/// <summary>
		/// This method doesn't currently validate that:
		/// 1. each DLL only depends on itself and those listed earlier in the list.
		/// 2. there aren't multiple bitnesses of the same DLL
		/// </summary>
		private void LoadDlls(string basePath, IEnumerable<string> fileNames, bool lenient)
		{
			foreach (string fileName in fileNames)
			{
				// Files load in list order. A null base path combines to just the file name, which
				// is then resolved against the assembly directory, where the native loader can read it.
				string path = DeploymentUtil.GetDeploymentFilePath(System.IO.Path.Combine(basePath ?? string.Empty, fileName), false, true);
				try
				{
					if (LoadLibrary(path) == IntPtr.Zero)
					{
						throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
					}
				}
				catch
				{
					// Lenient mode skips failures and goes on with the remaining files.
					if (!lenient)
					{
						throw;
					}
				}
			}
		}

		public void Load(bool lenient = true)
		{
			if (Is64BitOs)
			{
				LoadDlls(this.RelativePath64, this.Dlls64, lenient);
			}
			else
			{
				LoadDlls(this.RelativePath32, this.Dlls32, lenient);
			}
		}

		public bool Is64BitOs
		{
			get // derived from StackOverflow answer http://stackoverflow.com/questions/336633/how-to-detect-windows-64-bit-platform-with-net
			{
				// This variable is set for a 32-bit process on 64-bit Windows. Otherwise the
				// machine-level PROCESSOR_ARCHITECTURE, such as "AMD64", is used, and an unknown
				// value counts as 32-bit.
				string var = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
				if (string.IsNullOrEmpty(var))
				{
					var = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
				}
				if (string.IsNullOrEmpty(var))
				{
					return false;
				}
				return var.Contains("64");
			}
		}
	}
}
