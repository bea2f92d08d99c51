using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Qualara.Common;
using JetBrains.Annotations;
using ReflectionUtils = Qualara.Common.ReflectionUtils;

namespace Qualara.IO
{
	[PublicAPI]
	public sealed class FileSourceFactory
	{
		public static IFileSourceWithDecompression GetFileSource
			([NotNull] string url, ICredentials credentials = null)
		{
			if (!loadersCollected)
				CollectProtocolLoaders();

			if (string.IsNullOrEmpty(url))
				throw new ArgumentException("URL parameter must be non-empty");

			IFileSourceLoader loader = GetLoader(url);
			// The one-argument overload is used when no credentials are given, so loaders are not
			// passed a null credential.
			IFileSource fileSource = credentials != null
				? loader.CreateFileSource(url, credentials) : loader.CreateFileSource(url);
			return new FileSourceWithDecompression(fileSource);
		}

		public static IFileSourceWithDecompression GetFileSource([NotNull] Stream stream, StreamFileInfo fileInfo)
		{
			if (!loadersCollected)
				CollectProtocolLoaders();

			// The stream is treated as a single file described by fileInfo, and its name still
			// decides how it is decompressed.
			IFileSourceWithDecompression source = new FileSourceWithDecompression(
				new SingleStreamFileSource(stream, fileInfo));
			return source;
		}

		/// <summary>
		/// Returns true if there is a loader from the supplied URL
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static bool CanHandle([NotNull] string url)
		{
			if (!loadersCollected)
				CollectProtocolLoaders();

			if (string.IsNullOrEmpty(url))
				throw new ArgumentException("URL parameter must be non-empty");

			var loweredUrl = url.ToLowerInvariant();
			foreach (KeyValuePair<string, CreateSourceLoader> kvp in ProtocolLoaderFactories)
			{
				if (loweredUrl.StartsWith(kvp.Key + "://")) return true;
			}

			// A URL with no registered protocol still counts if it names an existing local
			// directory or file.
			if (Directory.Exists(url) || File.Exists(url)) return true;

			return false;
		}

		/// <summary>
		/// Called on each GetFileSource for that protocol, so every file source gets its own loader
		/// instance.
		/// </summary>
		public delegate IFileSourceLoader CreateSourceLoader();

		public static void RegisterProtocolLoaderFactory
			([NotNull] string urlProtocol, [NotNull] CreateSourceLoader loaderFactory)
		{
			// Rejected because the key "" would match any URL that begins with "://".
			if (urlProtocol.Length == 0)
				throw new ArgumentException("Url protocol (prefix) must not be empty");

			AddProtocolLoader(urlProtocol, loaderFactory, true);
		}

		public static void AddAssemblyToSearchForLoaders(Assembly assembly)
		{
			additionalAssemblies.Add(assembly);
			// The next lookup scans again, now including this assembly. Entries already in the
			// table are kept, and scanned types do not replace them.
			loadersCollected = false;
		}

		private static bool loadersCollected = false;

		private static readonly IList<Assembly> additionalAssemblies = new List<Assembly>();

		private static readonly object[] NO_ARGS = new object[0];

		private static readonly IDictionary<string, CreateSourceLoader> ProtocolLoaderFactories =
			new Dictionary<string, CreateSourceLoader>();

		private static void AddProtocolLoader
			(string urlProtocol, CreateSourceLoader loaderFactory, bool overrideExisting = false)
		{
			string key = urlProtocol.ToLowerInvariant();
			if (overrideExisting || !ProtocolLoaderFactories.ContainsKey(key))
				ProtocolLoaderFactories[key] = loaderFactory;
		}

		private static void CollectProtocolLoaders()
		{
			// Additional assemblies are listed first. Scanning never overrides, so when two loader
			// types claim the same protocol, the one met first keeps it.
			var assemblies = additionalAssemblies.ToList();
			assemblies.AddRange(ReflectionUtils.CollectAssemblies(typeof(FileSourceFactory)));
			var types = ReflectionUtils.GetAllSubclasses(typeof(IFileSourceLoader), false, null, assemblies.ToArray());

			foreach (Type type in types)
			{
				foreach (UrlProtocolAttribute urlAttribute in type.GetCustomAttributes
					(typeof(UrlProtocolAttribute), false).Cast<UrlProtocolAttribute>())
				{
					// Looked up once per attribute. A loader type with several
					// UrlProtocolAttribute entries gets one table entry per protocol.
					ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
					if (constructor == null)
					{
						throw new FileSourceException
							($"Type '{type}' implements {nameof(IFileSourceLoader)} and has {nameof(UrlProtocolAttribute)} " +
							 $"but does not have constructor with 'string' argument");
					}

					// The lambda captures this constructor, so each call creates a new loader with
					// no arguments.
					AddProtocolLoader(urlAttribute.UrlProtocol, () => constructor.Invoke(NO_ARGS) as IFileSourceLoader);
				}
			}

			loadersCollected = true;
		}

		[NotNull]
		private static IFileSourceLoader GetLoader([NotNull] string url)
		{
			var loweredUrl = url.ToLowerInvariant();
			int protocolDelim = loweredUrl.IndexOf("://", StringComparison.InvariantCulture);
			if (protocolDelim > 0)
			{
				var protocol = loweredUrl.Substring(0, protocolDelim);
				if (ProtocolLoaderFactories.TryGetValue(protocol, out var factories))
				{
					try
					{
						// A failure inside the factory is rethrown with the protocol name, so the
						// caller can see which loader failed.
						return factories();
					}
					catch (Exception ex)
					{
						throw new FileSourceException($"Failed to create loader for protocol '{protocol}'", ex);
					}
				}

				if (protocol != "file")
					throw new FileSourceException($"Cannot process file source for protocol '{protocol}'");
			}

			return new LocalFilesSourceLoader();
		}
	}
}
