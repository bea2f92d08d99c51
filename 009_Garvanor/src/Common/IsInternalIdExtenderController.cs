/*
 * Keeps the set of controls marked as internal-ID controls and hides all of them when
 * ShowHideControls runs, unless ShowInternalIdControls is set. It never makes a control visible
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Common
{
	public class IsInternalIdExtenderController : IDisposable
	{
		private readonly HashSet<Control> controlsToHide;
		private ContainerControl containerControl;

		public ContainerControl ContainerControl
		{
			get
			{
				return containerControl;
			}

			set
			{
				containerControl = value;
			}
		}

		public bool ShowInternalIdControls { get; set; }

		public IsInternalIdExtenderController()
		{
			controlsToHide = new HashSet<Control>();
		}

		public void ShowHideControls()
		{
			if (ShowInternalIdControls)
				return;
			foreach(var control in controlsToHide)
			{
				control.Visible = false;
			}
		}

		public bool GetIsInternalIdControl(Control control)
		{
			return controlsToHide.Contains(control);
		}

		public void SetIsInternalIdControl(Control control, bool isIdControl)
		{
			// The container itself is never registered, so it cannot hide itself.
			if (ReferenceEquals(containerControl, control)) return;
			if (!isIdControl && controlsToHide.Contains(control))
			{
				controlsToHide.Remove(control);
			}
			else if (isIdControl && !controlsToHide.Contains(control))
			{
				controlsToHide.Add(control);
			}
		}

		/// <summary>
		/// This only empties the set; controls that are already hidden stay hidden.
		/// </summary>
		public void Dispose()
		{
			controlsToHide.Clear();
		}
	}
}
