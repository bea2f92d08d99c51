/*
 * Looks up localized strings loaded in the background from a .resx file and writes them into
 * control Text. LoadFromFile fills a local map on a worker task, then under _sync merges it, sets
 * _loaded and pulses any waiters. GetString waits at most once per call for that signal before
 * reading the map under the same lock.
 */
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;
using System.Resources;
using System;
using NorveRel.Session;

namespace Garvanor.Common
{
	public class LocalizationResourceManager
	{
		public ISessionLogger Logger { get; set; }

		public const string DEFAULT_RESOURCE_FILE = "localization.resx";
		public const string CONTROLS_PREFIX = "Controls.";
		private const int FILE_LOAD_LOCK_TIMEOUT_MS = 250;
		private readonly object _sync = new object();
		private IDictionary<string, string> _resourceMap;
		private bool _loaded;

		public LocalizationResourceManager()
		{
			_resourceMap = new Dictionary<string, string>();
		}

		public string GetString(string key)
		{
			if (!_loaded)
			{
				lock (_sync)
				{
					if (!_loaded)
					{
						// Waits up to 250 ms while the lock is released; after a timeout the
						// lookup goes ahead and may return null until loading ends.
						Monitor.Wait(_sync, FILE_LOAD_LOCK_TIMEOUT_MS);
					}
				}
			}
			string value;
			lock (_sync)
			{
				if (_resourceMap.TryGetValue(key, out value))
				{
					return value;
				}
			}
			return null;
		}

		public void LoadResourcesAsync()
		{
			LoadResourcesFromFileAsync(DEFAULT_RESOURCE_FILE);
		}

		public void LoadResourcesFromFileAsync(string filePath)
		{
			Task.Run(() => LoadFromFile(filePath));
		}

		private void LoadFromFile(string filePath)
		{
			// Reading into a local map keeps the file I/O outside the lock.
			var entriesFromFile = new Dictionary<string, string>();
			try
			{
				using (var resourceSet = new ResXResourceSet(filePath))
				{
					foreach (DictionaryEntry entry in resourceSet)
					{
						// Resources that are not strings are skipped.
						if (entry.Value is string)
							entriesFromFile[(string)entry.Key] = (string)entry.Value;
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogExceptionAsync(e);
			}
			// This runs even after a failed read, so waiting callers are released; new entries
			// overwrite matching keys and leave the rest in place.
			lock (_sync)
			{
				if (entriesFromFile.Count > 0)
				{
					foreach (var kvp in entriesFromFile)
					{
						_resourceMap[kvp.Key] = kvp.Value;
					}
				}
				_loaded = true;
				Monitor.PulseAll(_sync);
			}
		}

		public void LocalizeControlRecursively(Control control)
		{
			LocalizeControl(control);
			foreach (Control inner in control.Controls)
			{
				LocalizeControlRecursively(inner);
			}
		}

		public void LocalizeControl(Control control)
		{
			string localized = null;
			// Keys are tried as Text, then Name, then a string Tag, each with the prefix added:
			// Text "OK" looks up "Controls.OK". With no match, Text stays as it is.
			if (!string.IsNullOrEmpty(control.Text))
			{
				localized = GetString(CONTROLS_PREFIX + control.Text);
			}
			if (localized == null && !string.IsNullOrEmpty(control.Name))
			{
				localized = GetString(CONTROLS_PREFIX + control.Name);
			}
			if (localized == null && !string.IsNullOrEmpty(control.Tag as string))
			{
				localized = GetString(CONTROLS_PREFIX + control.Tag);
			}
			if (localized != null)
			{
				control.Text = localized;
			}
		}
	}
}
