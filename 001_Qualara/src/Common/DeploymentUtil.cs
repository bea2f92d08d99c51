using System;
using System.Reflection;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Permissions;

using Qualara.IO;

namespace Qualara.Common
{
	public static class DeploymentUtil
	{
		private static bool _deploymentTried;
		private static Uri _deploymentUri;

		/// <summary>
		/// The result, including null after a failure, is worked out once and cached; later calls
		/// never retry.
		/// </summary>
		public static Uri GetDeploymentUri()
		{
			if (!_deploymentTried)
			{
				try
				{
					_deploymentUri = ClickOnceDeploymentUtil.GetDeploymentUri();
				}
				catch (Exception)
				{
					_deploymentUri = null;
				}
				_deploymentTried = true;
			}
			return _deploymentUri;
		}

		private static bool _assemblyTried;
		private static string _assemblyDir;
		public static string GetAssemblyDirectoryPath()
		{
			if (!_assemblyTried)
			{
				try
				{
					// CodeBase is a file URI; LocalPath turns it into a file-system path.
					UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
					_assemblyDir = System.IO.Path.GetDirectoryName(uri.Uri.LocalPath);
				}
				catch (Exception)
				{
					_assemblyDir = null;
				}
				_assemblyTried = true;
			}
			return _assemblyDir;
		}

		/// <summary>
		/// Resolves a file name against the ClickOnce deployment location, if there is one;
		/// otherwise against the directory of the executing assembly.
		/// </summary>
		/// <param name="fileName">Filename to be resolved</param>
		/// <param name="existingFileOnly">Check if a file exists at the resolved local path</param>
		/// <param name="localFileOnly">Do not consider the case that this is a web resource</param>
		public static string GetDeploymentFilePath(string fileName, bool existingFileOnly = true, bool localFileOnly = false)
		{
			if (!localFileOnly)
			{
				var deploymentUri = GetDeploymentUri();
				if (deploymentUri != null)
				{
					// A deployment URI yields a URI string and skips the existence check, even
					// when existingFileOnly is set.
					return new Uri(deploymentUri, fileName).ToString();
				}
			}
			string assemblyDir = GetAssemblyDirectoryPath();
			// Falls back to the executable directory when the assembly directory could not be
			// determined.
			string path = System.IO.Path.Combine(assemblyDir ?? QualaraUtil.GetExeDirectory(), fileName);
			if (existingFileOnly && !File.Exists(path))
			{
				return null;
			}
			return path;
		}

		public static IFileSource OpenDeploymentFilePath(string fileName)
		{
			string path = GetDeploymentFilePath(fileName);
			if (!string.IsNullOrEmpty(path))
			{
				return FileSourceFactory.GetFileSource(path); // currently this blindly sets null credentials
			}

			return null;
		}
	}
}
