using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;
using NorveRel.Config;
using NorveRel.Session;
using JetBrains.Annotations;
using Qualara;
using Qualara.Config;
using Qualara.Exceptions;
using Qualara.GUI.QuickSearchGrid;
using Garvanor.IoC;
using EvtaTo.Config;

namespace Garvanor.Config
{
	/// <summary>
	/// Stores which features of the user interface are enabled and hides the disabled ones.
	/// </summary>
	public class FeatureManager
	{
		/// <summary>
		/// Feature names are unique; it is guarded by SyncRoot.
		/// </summary>
		private readonly IDictionary<string, Feature> features;

		public const string BOOKMARKS = "Bookmarks";
		public const string BLAST = "barButtonBlast";

		public ConnectionGroupManager ConnectionGroupManager { get; set; }

		public readonly object SyncRoot = new object();

		public FeatureManager()
		{
			features = new Dictionary<string, Feature>();
		}

		public void RegisterFeature(Feature feature)
		{
			lock (SyncRoot)
			{
				if (features.ContainsKey(feature.Name))
					throw new QualaraException("Feature \"" + feature.Name + "\" already exists");
				features.Add(feature.Name, feature);
			}
		}

		public Feature RegisterFeature(string name, bool enabled)
		{
			var feature = new Feature { Name = name, Label = name, Enabled = enabled };
			RegisterFeature(feature);
			return feature;
		}

		/// <summary>
		/// When a ConnectionGroupManager is set it overrides the local table entirely; null means
		/// the name is unknown.
		/// </summary>
		public bool? IsEnabled(string name, bool? defaultEnabled = null)
		{
			if (ConnectionGroupManager != null)
			{
				return ConnectionGroupManager.IsFeatureEnabled(name, defaultEnabled);
			}
			lock (SyncRoot)
			{
				Feature feature;
				return features.TryGetValue(name, out feature) ? feature.Enabled : defaultEnabled;
			}
		}

		public void SetEnabled(string name, bool enabled)
		{
			// Does nothing when a ConnectionGroupManager is in use, so local settings are ignored
			// then.
			if (ConnectionGroupManager != null)
				return;
			lock (SyncRoot)
			{
				Feature feature;
				if (!features.TryGetValue(name, out feature))
				{
					throw new QualaraException("Feature \"" + name + "\" does not exist");
				}
				feature.Enabled = enabled;
			}
		}

		public bool FeatureExists(string name)
		{
			if (ConnectionGroupManager != null)
			{
				return ConnectionGroupManager.IsFeatureEnabled(name, null).HasValue;
			}
			lock (SyncRoot)
			{
				return features.ContainsKey(name);
			}
		}

		/// <summary>
		/// Lookup order: "FormName.ItemName", then the item name, then a string Tag; the first
		/// known setting wins, otherwise defaultEnabled.
		/// </summary>
		public bool IsEnabled(System.Windows.Forms.Form parentForm, IFeatureItem item, bool defaultEnabled)
		{
			lock (SyncRoot)
			{
				if (parentForm != null)
				{
					var enabled = IsEnabled(parentForm.Name + "." + item.Name);
					if (enabled != null)
						return enabled.Value;
				}
				var enabled2 = IsEnabled(item.Name);
				if (enabled2 != null)
					return enabled2.Value;
				var tag = item.Tag as string;
				if (tag != null)
				{
					var enabled3 = IsEnabled(tag);
					if (enabled3 != null)
						return enabled3.Value;
				}
			}
			return defaultEnabled;
		}

		public bool IsEnabled(System.Windows.Forms.Form parentForm, System.Windows.Forms.Control control, bool defaultEnabled)
		{
			return IsEnabled(parentForm, new ControlFeatureItem(control), defaultEnabled);
		}

		public bool IsEnabled(System.Windows.Forms.Control control, bool defaultEnabled)
		{
			return IsEnabled(control.FindForm(), new ControlFeatureItem(control), defaultEnabled);
		}

		/// <summary>
		/// Submenus are handled before their own link, so nested items get hidden even when the
		/// parent stays. Only explicit false hides; unknown names stay visible.
		/// </summary>
		public void ConfigureMenuBar(DevExpress.XtraBars.Bar menuBar)
		{
			lock (SyncRoot)
			{
				// Collected first and hidden afterwards, so the link collection is not changed
				// while it is enumerated.
				List<DevExpress.XtraBars.LinkPersistInfo> linksToRemove = new List<DevExpress.XtraBars.LinkPersistInfo>();
				foreach (DevExpress.XtraBars.LinkPersistInfo link in menuBar.LinksPersistInfo.OfType<DevExpress.XtraBars.LinkPersistInfo>())
				{
					if (link.Item is DevExpress.XtraBars.BarSubItem)
					{
						ConfigureSubMenuBar(link.Item as DevExpress.XtraBars.BarSubItem);
					}

					bool? enabled = IsEnabled(link.Item.Name);
					if ((enabled.HasValue) && (!enabled.Value))
					{
						linksToRemove.Add(link);
					}
				}

				foreach (DevExpress.XtraBars.LinkPersistInfo link in linksToRemove)
				{
					link.Item.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
					link.Visible = false;
				}
			}
		}

		private void ConfigureSubMenuBar(DevExpress.XtraBars.BarSubItem subMenu)
		{
			lock (SyncRoot)
			{
				List<DevExpress.XtraBars.LinkPersistInfo> linksToRemove = new List<DevExpress.XtraBars.LinkPersistInfo>();
				foreach (DevExpress.XtraBars.LinkPersistInfo link in subMenu.LinksPersistInfo.OfType<DevExpress.XtraBars.LinkPersistInfo>())
				{
					if (link.Item is DevExpress.XtraBars.BarSubItem)
					{
						ConfigureSubMenuBar(link.Item as DevExpress.XtraBars.BarSubItem);
					}

					bool? enabled = IsEnabled(link.Item.Name);
					if ((enabled.HasValue) && (!enabled.Value))
					{
						linksToRemove.Add(link);
					}
				}

				foreach (DevExpress.XtraBars.LinkPersistInfo link in linksToRemove)
				{
					link.Item.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
					link.Visible = false;
				}
			}
		}

		/// <summary>
		/// Configures the non-hidden tabs of the tabControl according to per Feature settings.
		/// </summary>
		/// <param name="tabControl">The tab control.</param>
		/// <returns></returns>
		public IList<System.Windows.Forms.TabPage> ConfigureTabs(System.Windows.Forms.TabControl tabControl)
		{
			List<System.Windows.Forms.TabPage> controlsToHide;
			lock (SyncRoot)
			{
				// Built under the lock; removal happens outside it, since it touches the UI.
				controlsToHide = tabControl.TabPages.OfType<System.Windows.Forms.TabPage>().Where(tp => !IsEnabled(tp, true)).ToList();
			}
			foreach (var tp in controlsToHide)
				TorleNex.Common.TabUtils.RemoveTabIfPossible(tabControl, tp, "");
			return controlsToHide;
		}

		/// <summary>
		/// Configures the non-hidden tabs of the tabControl according to per Feature settings.
		/// </summary>
		/// <param name="tabControl">The tab control.</param>
		/// <returns></returns>
		public IList<DevExpress.XtraTab.XtraTabPage> ConfigureTabs(DevExpress.XtraTab.XtraTabControl tabControl)
		{
			List<DevExpress.XtraTab.XtraTabPage> controlsToHide;
			lock (SyncRoot)
			{
				controlsToHide = tabControl.TabPages.Where(tp => !IsEnabled(tp, true)).ToList();
			}
			foreach (var tp in controlsToHide)
				tp.PageVisible = false;
			return controlsToHide;
		}

		/// <summary>
		/// Configures the list of masked field names to match Feature settings.
		/// </summary>
		/// <param name="grid">The grid.</param>
		/// <returns></returns>
		public IList<string> ConfigureMaskedFields(TorleNex.Grid.IQuickSearchControl grid)
		{
			System.Windows.Forms.Form form = null;
			var control = grid as System.Windows.Forms.Control;
			if (control != null)
				form = control.FindForm();
			List<string> maskedFieldNames;
			lock (SyncRoot)
			{
				// A field is masked when disabled under "GridName.Field" or "GridTag.Field" keys.
				maskedFieldNames = grid.DataSource.Fields.Where(f => !IsEnabled(form, new GridFieldFeatureItem(grid, f), true))
										.Select(f => f.PropertyName).ToList();
			}
			grid.MaskedFieldNames = maskedFieldNames;
			return maskedFieldNames;
		}

		/// <summary>
		/// Hides disabled children and returns them. Children of a hidden item are not visited, and
		/// those of a visible item are walked in turn.
		/// </summary>
		private IList<object> ConfigureRecursive<TParent, TChild>(TParent parent, Func<TParent, IEnumerable<TChild>> getParentChild,
				Func<TChild, IEnumerable<TChild>> getChildChild,
				Func<TChild, IFeatureItem> wrapChild, System.Windows.Forms.Form parentForm, bool defaultEnabled)
		{
			var invisibleChildren = new List<object>();

			foreach (TChild child in getParentChild(parent))
			{
				var childItem = wrapChild(child);
				if (IsEnabled(parentForm, childItem, defaultEnabled))
				{
					invisibleChildren.AddRange(ConfigureRecursive(child, getChildChild, getChildChild, wrapChild,
						parentForm, defaultEnabled));
				}
				else
				{
					invisibleChildren.Add(child);
					childItem.Visible = false;
				}
			}
			return invisibleChildren;
		}

		/// <summary>
		/// Configures the menu according to per Feature settings (that is, hides menu items that are not enabled).
		/// </summary>
		/// <param name="menu">The menu.</param>
		/// <param name="parentControl">The <see cref="System.Windows.Forms.Control"/> to which the <paramref name="menu"/> belongs, or null.
		/// If null, it is retrieved from the <paramref name="menu"/>'s SourceControl property if possible.</param>
		/// <param name="parentForm">The <see cref="System.Windows.Forms.Form"/> to which the <paramref name="menu"/> corresponds, or null.
		/// If null, it is retrieved by parentControl's FindForm if parentControl is not null.</param>
		/// <param name="defaultEnabled">If the enabled flag of the menu items cannot be determined from the per Feature settings,
		/// this is the defult value.</param>
		/// <returns></returns>
		public IList<System.Windows.Forms.Menu> ConfigureMenu(System.Windows.Forms.Menu menu, System.Windows.Forms.Control parentControl = null, System.Windows.Forms.Form parentForm = null, bool defaultEnabled = true)
		{
			if (parentControl == null)
			{
				var contextMenu = menu as System.Windows.Forms.ContextMenu;
				if (contextMenu != null)
					parentControl = contextMenu.SourceControl;
			}
			if ((parentForm == null) && (parentControl != null))
				parentForm = parentControl.FindForm();

			return Qualara.Common.QualaraUtil.CastList<System.Windows.Forms.Menu>(ConfigureRecursive(menu, parent => parent.MenuItems.OfType<System.Windows.Forms.MenuItem>(),
				child => child.MenuItems.OfType<System.Windows.Forms.MenuItem>(), menuItem => new MenuFeatureItem(menuItem),
				parentForm, defaultEnabled));
		}

		/// <summary>
		/// Configures the tool strip.
		/// </summary>
		/// <param name="toolStrip">The tool strip.</param>
		/// <param name="parentControl">The <see cref="System.Windows.Forms.Control"/> to which the <paramref name="toolStrip"/> belongs, or null.
		/// If null, it is retrieved from the <paramref name="toolStrip"/>'s Parent property if possible.</param>
		/// <param name="parentForm">The <see cref="System.Windows.Forms.Form"/> to which the <paramref name="toolStrip"/> corresponds, or null.
		/// If null, it is retrieved by the <paramref name="toolStrip"/>'s FindForm() method (first) or if parentControl is not null, then parentForm is
		/// retrieved by parentControl's FindForm if parentControl is not null.</param>
		/// <param name="defaultEnabled">If the enabled flag of the toolStrip items cannot be determined from the per Feature settings,
		/// this is the defult value.</param>
		/// <returns></returns>
		public IList<System.Windows.Forms.ToolStripItem> ConfigureToolStrip(System.Windows.Forms.ToolStrip toolStrip, System.Windows.Forms.Control parentControl = null, System.Windows.Forms.Form parentForm = null, bool defaultEnabled = true)
		{
			if ((parentControl == null))
				parentControl = toolStrip.Parent;
			if (parentForm == null)
			{
				parentForm = toolStrip.FindForm();
				if ((parentForm == null) && (parentControl != null))
					parentForm = parentControl.FindForm();
			}

			return Qualara.Common.QualaraUtil.CastList<System.Windows.Forms.ToolStripItem>(ConfigureRecursive(toolStrip, parent => parent.Items.OfType<System.Windows.Forms.ToolStripItem>(),
				child => !(child is System.Windows.Forms.ToolStripDropDownItem) ? Enumerable.Empty<System.Windows.Forms.ToolStripItem>() :
					((System.Windows.Forms.ToolStripDropDownItem)child).DropDownItems.OfType<System.Windows.Forms.ToolStripItem>(),
				toolStripItem => new ToolStripFeatureItem(toolStripItem),
				parentForm, defaultEnabled));
		}

		/// <summary>
		/// Determines if the visibility of <paramref name="feature"/> is enabled by the per Feature configuration.
		/// Sets (hides) its visibility according to the per Feature configuration.
		/// </summary>
		/// <param name="parentControl">The <see cref="System.Windows.Forms.Control"/> to which the <paramref name="feature"/> belongs, or null.
		/// Used to retrieve parentForm for the <see cref="FeatureManager.IsEnabled(System.Windows.Forms.Form,Garvanor.Config.IFeatureItem,bool)"/> method.</param>
		/// <param name="feature"></param>
		/// <param name="defaultEnabled">If the enabled flag of the <paramref name="feature"/> cannot be determined
		/// from the per Feature settings, this is the defult value.</param>
		/// <returns></returns>
		public bool ConfigureFeature(System.Windows.Forms.Control parentControl, IFeatureItem feature, bool defaultEnabled = true)
		{
			var enabled = IsEnabled(parentControl == null ? null : parentControl.FindForm(), feature, defaultEnabled);
			feature.Visible = enabled;
			return enabled;
		}

		/// <summary>
		/// Reads the config section.
		/// </summary>
		/// <param name="section"></param>
		public void ReadConfigSection(FeaturesSection section)
		{
			if (section == null) return;
			// Values must parse as true or false in any case; anything else throws
			// FormatException.
			if (section.Features == null) return;
			lock (SyncRoot)
			{
				foreach (FeatureElement featureElem in section.Features)
				{
					bool enabled = Boolean.Parse(featureElem.Enabled.ToLowerInvariant().Trim());

					// Existing features are updated and new ones registered; the lock is
					// re-entrant, so the nested calls are fine.
					if (FeatureExists(featureElem.Name))
					{
						SetEnabled(featureElem.Name, enabled);
						continue;
					}

					var label = featureElem.Label;
					if (string.IsNullOrEmpty(label))
						label = featureElem.Name;
					RegisterFeature(new Feature { Name = featureElem.Name, Label = label, Enabled = enabled });
				}
			}
		}


		public void ReadConfigFile(QualaraConfig cfg)
		{
			ReadConfigSection(cfg["FeaturesSection"] as FeaturesSection);
		}

		public void ReadConfigFile()
		{
			ReadConfigFile(QualaraConfig.Instance);
		}

		public void CheckIdFields(FieldList fields, params string[] idFieldNames)
		{
			// Hides the named ID fields unless ShowInternalIds is on; names not in the list are
			// skipped.
			if (Properties.Settings.Default.ShowInternalIds) return;
			foreach (var name in idFieldNames)
			{
				if (fields.Contains(name))
					fields[name].Visible = false;
			}
		}
	}

	public class FeaturesSection : EvtaTo.Config.FeaturesSection
	{
	}

	class ControlFeatureItem : IFeatureItem
	{
		[NotNull]
		public readonly System.Windows.Forms.Control Control;

		public ControlFeatureItem([NotNull] System.Windows.Forms.Control control)
		{
			Control = @control;
		}

		public string Name
		{
			[CanBeNull]
			get { return Control.Name; }
		}

		[CanBeNull]
		public object Tag
		{
			get { return Control.Tag; }
		}

		public bool Visible
		{
			get { return Control.Visible; }
			set { Control.Visible = value; }
		}
	}

	class MenuFeatureItem : IFeatureItem
	{
		[NotNull]
		public readonly System.Windows.Forms.Menu MenuItem;

		public MenuFeatureItem([NotNull] System.Windows.Forms.Menu menuItem)
		{
			MenuItem = menuItem;
		}

		public string Name
		{
			[CanBeNull]
			get { return MenuItem.Name; }
		}

		[CanBeNull]
		public object Tag
		{
			get { return MenuItem.Tag; }
		}

		public bool Visible
		{
			get
			{
				var menuItem = MenuItem as System.Windows.Forms.MenuItem;
				// A top-level Menu that is not a MenuItem counts as visible, and setting it has no
				// effect.
				return (menuItem == null) || menuItem.Visible;
			}
			set
			{
				var menuItem = MenuItem as System.Windows.Forms.MenuItem;
				if (menuItem != null)
					menuItem.Visible = value;
			}
		}
	}

	public class ToolStripFeatureItem : IFeatureItem
	{
		[NotNull]
		private readonly System.Windows.Forms.ToolStripItem Item;

		public ToolStripFeatureItem(System.Windows.Forms.ToolStripItem toolStripItem)
		{
			Item = toolStripItem;
		}

		public string Name
		{
			[CanBeNull]
			get { return Item.Name; }
		}

		[CanBeNull]
		public object Tag
		{
			get { return Item.Tag; }
		}

		public bool Visible
		{
			get { return Item.Visible; }
			set { Item.Visible = value; }
		}
	}

	public class GridFieldFeatureItem : IFeatureItem
	{
		public readonly TorleNex.Grid.IQuickSearchControl Grid;
		public readonly string FieldName;

		public GridFieldFeatureItem(TorleNex.Grid.IQuickSearchControl grid, FieldInfo field)
		{
			Grid = grid;
			FieldName = field.PropertyName;
		}

		public string Name
		{
			[CanBeNull]
			get
			{
				var control = Grid as System.Windows.Forms.Control;
				return control != null ? control.Name + "." + FieldName : null;
			}
		}

		[CanBeNull]
		public object Tag
		{
			get
			{
				var control = Grid as System.Windows.Forms.Control;
				// A null Tag gives ".Field", so an empty tag key can still match.
				return control != null ? (control.Tag ?? "").ToString() + "." + FieldName : null;
			}
		}

		public bool Visible
		{
			get
			{
				return Grid.MaskedFieldNames == null ? true : !Grid.MaskedFieldNames.Contains(FieldName);
			}
			set
			{
				// A new list is created when none exists and written back, so the grid sees the
				// change.
				IList<string> maskedFieldNames = Grid.MaskedFieldNames ?? new List<string>();
				if (value) //visible
				{
					maskedFieldNames.Remove(FieldName);
				}
				else if (!maskedFieldNames.Contains(FieldName))
					maskedFieldNames.Add(FieldName);
				Grid.MaskedFieldNames = maskedFieldNames;
			}
		}
	}

	[JetBrains.Annotations.UsedImplicitly]
	public class WebBrowserTabSection : ConfigurationSection
	{
		[ConfigurationProperty("TabName")]
		public string TabName
		{
			get { return (string)this["TabName"]; }
			set { this["TabName"] = value; }
		}

		[ConfigurationProperty("URL")]
		public string URL
		{
			get { return (string)this["URL"]; }
			set { this["URL"] = value; }
		}

		[ConfigurationProperty("IsSelected")]
		public bool IsSelected
		{
			get { return (bool)this["IsSelected"]; }
			set { this["IsSelected"] = value; }
		}
	}
}
