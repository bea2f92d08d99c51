/*
 * Saves and restores the visible state of Windows Forms controls (text, selections, check marks,
 * tab pages, list selections and custom provider values) in one XML file in isolated storage. Each
 * save walks a control tree, builds a ChildControlStates keyed by the anchor control's qualified
 * name, and replaces any earlier tree with that key before rewriting the whole file. RestoreState
 * reads the file back, finds the tree for the anchor, and resolves each stored name to a child
 * control through FindControl before applying the value. Once DeleteAllControlStates runs, the
 * static readOnly flag turns every later save in the process into a no-op.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Qualara.Common;
using Qualara.IO;

namespace Qualara.GUI
{
	public class GuiState
	{
		private const string FNAME = "state.xml";

		private static bool ignoreErrors = true;
		private static bool readOnly = false;

		public GuiState()
		{
		}

		/// <summary>
		/// With all false, only direct children that are RestoreSessionControl are walked, each
		/// with its whole subtree; other children and their descendants are skipped.
		/// </summary>
		public static void SaveState([NotNull] Control controlToSave, bool all)
		{
			if (readOnly) return;
			var mytree = new ChildControlStates(QualaraUtil.FullyQualifiedControlName(controlToSave));
			foreach (Control childControl in controlToSave.Controls)
			{
				if (all)
				{
					CollectControlState(childControl, mytree);
				}
				else
				{
					if (childControl is RestoreSessionControl)
						CollectControlState(childControl, mytree);
				}
			}
			StoreInFile(mytree);
		}

		/// <summary>
		/// The provider must also be a Control, or the casts below throw InvalidCastException.
		/// </summary>
		public static void SaveState([NotNull] ISavedStateProvider provider)
		{
			if (readOnly) return;
			var mytree = new ChildControlStates(QualaraUtil.FullyQualifiedControlName((Control)provider));
			CollectControlState((Control)provider, mytree);
			StoreInFile(mytree);
		}

		/// <summary>
		/// Walks the tree depth first, storing children before the control's own value. A
		/// provider's value is stored under its name plus ".ISavedStateProvider", and its return
		/// value decides whether its children are walked. If the provider throws, nothing is stored
		/// for it but its children are still walked, because collectChildControls keeps its initial
		/// true.
		/// </summary>
		private static void CollectControlState(Control control, ChildControlStates storedStates)
		{
			bool collectChildControls = true;
			if (control is ISavedStateProvider)
			{
				object value;
				try
				{
					collectChildControls = ((ISavedStateProvider)control).CollectControlState(out value);
				}
				catch (Exception ex)
				{
					Trace.TraceError("Error restoring state of " + control.Name + ": " + ex);
					value = null;
				}
				if (value != null)
				{
					try
					{
						string name = QualaraUtil.FullyQualifiedControlName(control) + "." + nameof(ISavedStateProvider);
						storedStates.Add(new OneControlState(name, value));
					}
					catch (Exception ex)
					{
						Trace.TraceWarning("Error saving control state for {0}: {1}", QualaraUtil.FullyQualifiedControlName(control), ex);
					}
				}
			}
			if (!collectChildControls) return;
			foreach (Control cc in control.Controls)
			{
				CollectControlState(cc, storedStates);
			}
			if (control is TextBox)
			{
				var box = control as TextBox;
				// Password boxes are stored through StringCipher.Encode, and RestoreState decodes
				// them with the matching Decode.
				if (box.UseSystemPasswordChar || box.PasswordChar != '\0')
				{
					string encodedValue = StringCipher.Encode(box.Text);
					storedStates.Add(new OneControlState(QualaraUtil.FullyQualifiedControlName(control), encodedValue));
				}
				else
				{
					storedStates.Add(new OneControlState(QualaraUtil.FullyQualifiedControlName(control), control.Text));
				}
			}
			else if (control is ComboBox)
			{
				var box = control as ComboBox;
				storedStates.Add(new OneControlState(QualaraUtil.FullyQualifiedControlName(control), box.SelectedIndex));
			}
			else if (control is CheckBox)
			{
				var box = control as CheckBox;
				storedStates.Add(new OneControlState(QualaraUtil.FullyQualifiedControlName(control), box.Checked));
			}
			else if (control is RadioButton)
			{
				var box = control as RadioButton;
				storedStates.Add(new OneControlState(QualaraUtil.FullyQualifiedControlName(control), box.Checked));
			}
			else if (control is TabControl)
			{
				var box = control as TabControl;
				storedStates.Add(new OneControlState(QualaraUtil.FullyQualifiedControlName(control), box.SelectedIndex));
			}
			else if (control is ListBox)
			{
				var box = control as ListBox;
				// Selected indices are joined with single spaces, for example "0 3 5", and an
				// empty string means no selection.
				StringBuilder builder = new StringBuilder();
				foreach (var selin in box.SelectedIndices)
				{
					if (builder.Length != 0)
						builder.Append(" ");
					builder.Append(selin);
				}
				storedStates.Add(new OneControlState(QualaraUtil.FullyQualifiedControlName(control), builder.ToString()));
			}
		}

		/// <summary>
		/// Resolves a dotted path one segment per call. With container "Dlg" and path
		/// "Dlg.grp.txt", the first part matches the container, so "grp" is searched for in all
		/// descendants and the call repeats with "grp.txt"; that finds "txt", and the last call
		/// with "txt" returns the container itself.
		/// </summary>
		private static Control FindControl(Control container, string controlNameAfterDot)
		{
			int ind = controlNameAfterDot.IndexOf('.');
			if (ind != -1)
			{
				var parts = controlNameAfterDot.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length > 1)
				{
					string controlId;
					if (parts[0] == container.Name)
						controlId = parts[1];
					else
						controlId = parts[0];
					var contrs = container.Controls.Find(controlId, true);
					if (contrs.Length > 0)
					{
                        return FindControl(contrs[0], controlNameAfterDot.Substring(ind + 1));
					}
					string s = "Cannot find control with this name:" + controlNameAfterDot;
					Trace.TraceError(s);
					if (!ignoreErrors)
					{
						switch (MessageBox.Show(s + ". Ignore incoming errors?", "Restore state of dialog", MessageBoxButtons.YesNo))
						{
							case DialogResult.Yes:
								ignoreErrors = true;
								break;
							case DialogResult.No:
								ignoreErrors = false;
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
					}
					return null;
				}
				// Only reached when the path holds a dot but splits into fewer than two non-empty
				// parts, such as "abc.".
				throw new Qualara.Exceptions.QualaraException($"cannot split {controlNameAfterDot}");
			}
			// A trailing "ISavedStateProvider" segment maps back to the container, which matches
			// the name CollectControlState gives provider values.
			if ((container.Name == controlNameAfterDot) || (controlNameAfterDot == nameof(ISavedStateProvider)))
			{
				return container;
			}
			var controls = container.Controls.Find(controlNameAfterDot, true);
			if (controls.Length > 0)
				return controls[0];
			return null;
		}

		/// <summary>
		/// Returns true whenever the file could be read, even if no tree exists for this anchor.
		/// </summary>
		public static bool RestoreState([NotNull] Control controlToRestore)
		{
			var controlName = QualaraUtil.FullyQualifiedControlName(controlToRestore);
			var allStates = ReadAllStates();
			if (allStates != null)
			{
				ChildControlStates mytree = allStates.AllControlStates.FirstOrDefault(s => s.AnchorControlName == controlName);
				if (mytree != null)
				{
					foreach (OneControlState contrstate in mytree.States)
					{
						// An entry whose name lacks the anchor name stops the restore at once and
						// returns false, leaving the remaining entries unapplied, unless the
						// anchor is itself a provider.
						if ((contrstate.Name.IndexOf(controlName, StringComparison.InvariantCulture) < 0) && !(controlToRestore is ISavedStateProvider))
						{
							//fail
							return false;
						}
						// Drops the anchor name and its following dot, so only the path below the
						// anchor is resolved.
						string controlNameAfterDot = contrstate.Name.Substring(controlName.Length + 1);
						Control myControl = FindControl(controlToRestore, controlNameAfterDot);
						try
						{
							// A wrong stored type makes a cast throw; the catch below logs it and
							// the loop goes on to the next entry.
							if (myControl != null)
							{
								Control c = myControl;
								if (c is ISavedStateProvider)
								{
									((ISavedStateProvider)c).RestoreControlState(contrstate.Value);
								}
								else if (c is TextBox)
								{
									var box = c as TextBox;
									if (box.UseSystemPasswordChar || box.PasswordChar != '\0')
									{
										box.Text = StringCipher.Decode((string)contrstate.Value);
									}
									else
									{
										c.Text = (string)contrstate.Value;
									}
								}
								else if (c is ComboBox)
								{
									var box = c as ComboBox;
									if (box.Items.Count > (int)contrstate.Value)
										box.SelectedIndex = (int)contrstate.Value;
								}
								else if (c is CheckBox)
								{
									var box = c as CheckBox;
									box.Checked = (bool)contrstate.Value;
								}
								else if (c is RadioButton)
								{
									var box = c as RadioButton;
									box.Checked = (bool)contrstate.Value;
								}
								else if (c is TabControl)
								{
									var box = c as TabControl;
									box.SelectedIndex = (int)contrstate.Value;
								}
								else if (c is ListBox)
								{
									var box = c as ListBox;
									// Clearing first makes the stored indices replace the current
									// selection; indices that fail to parse or lie past the item
									// count are skipped.
									box.ClearSelected();
									string s = contrstate.Value as string;
									if (s != null)
									{
										foreach (string selectedIndex in s.Split())
										{
											int i;
											if (int.TryParse(selectedIndex, out i) && i < box.Items.Count)
											{
												box.SelectedIndex = i;
											}
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							Trace.TraceWarning("Error restoring control state for {0}: {1}", contrstate.Name, ex);
						}
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Read, modify, write: the anchor's old tree is removed and the new one appended, so the
		/// file holds at most one tree per anchor name. Any failure is only traced and the old file
		/// may stay in place.
		/// </summary>
		private static void StoreInFile(ChildControlStates treeToSave)
		{
			if (readOnly) return;
			try
			{
				using (var storage = IOUtils.GetIsolatedFileStorage())
				{
					var allStates = ReadAllStates();
					allStates.AllControlStates.RemoveAll(c => c.AnchorControlName == treeToSave.AnchorControlName);
					allStates.AllControlStates.Add(treeToSave);
					using(var stream = new IsolatedStorageFileStream(FNAME, FileMode.Create, storage))
					{
						// Writing must use the same code page as ReadAllStates, or non-ASCII text
						// would not round-trip.
						using (StreamWriter writer = new StreamWriter(stream, Encoding.GetEncoding(1251)))
						{
							XmlSerializer xmlSerializer = new XmlSerializer(typeof (StoredControlStates));
							xmlSerializer.Serialize(writer, allStates);	
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Error saving control state: " + ex);
			}
		}

		public static void DeleteAllControlStates()
		{
			try
			{
				// Set before the delete and never reset here, so later saves in this process write
				// nothing even if the delete fails.
				readOnly = true;
				using (var storage = IOUtils.GetIsolatedFileStorage())
				{
					storage.DeleteFile(FNAME);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Error deleting isolated storage file \"{0}\": {1}\n{2}", FNAME, ex.FullStackTrace(), ex.FullStackTrace().FilterStackTrace(null));
			}
		}

		/// <summary>
		/// A missing, empty or malformed file yields an empty StoredControlStates rather than an
		/// exception; DTD processing and external resolution are turned off for the read.
		/// </summary>
		public static StoredControlStates ReadAllStates()
		{
			using (var storage = IOUtils.GetIsolatedFileStorage())
			{
				var xmlSerializer = new XmlSerializer(typeof(StoredControlStates));
				try
				{
					using (var stream = new IsolatedStorageFileStream(FNAME, FileMode.Open, FileAccess.Read, storage))
					{
						using (XmlTextReader xr = new XmlTextReader(new StreamReader(stream, Encoding.GetEncoding(1251))) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
						{
							if (xr.EOF) return new StoredControlStates();
							return (StoredControlStates) xmlSerializer.Deserialize(xr);
						}
					}
				}
				catch (Exception)
				{
					//referenced file might not exist
					return new StoredControlStates();
				}
			}
		}

		public bool IsStoredCheckAuto => true;
	}

	class PointComparer : IComparer<Point>
	{
		/// <summary>
		/// Orders points by X only, so two points with equal X compare as equal whatever their Y.
		/// </summary>
		public int Compare(Point p1, Point p2)
		{
			return p1.X.CompareTo(p2.X);
		}
	}
}
