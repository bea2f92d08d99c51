using System.ComponentModel;
using JetBrains.Annotations;
using System.Windows.Forms;
using Qualara.GUI;

namespace Garvanor.Common
{
	/// <summary>
	/// Hides controls marked as internal ID at EndInit, unless in design mode or the
	/// ShowInternalIds setting is on.
	/// </summary>
	[Description("Provides each control on a container with an IsIdControl property. The component hides the controls that are registered as ID controls if HideIdFields is set to true when those controls are loaded.")]
	[ProvideProperty("IsInternalIdControl", typeof(Control))]
	public class IsInternalIdExtender : System.ComponentModel.Component, IExtenderProvider, ISupportInitialize
	{
		private readonly IsInternalIdExtenderController controller;

		/// <summary>
		/// Gets or sets the container control.
		/// </summary>
		/// <value>The container control.</value>
		[Description("The control that contains this component.")]
		public ContainerControl ContainerControl
		{
			get
			{
				return controller.ContainerControl;
			}

			set
			{
				controller.ContainerControl = value;
			}
		}

		public IsInternalIdExtender()
		{
			controller = new IsInternalIdExtenderController();
			// Decided once at construction; changing the setting later does not affect this
			// instance.
			controller.ShowInternalIdControls = GuiUtils.IsDesignMode() || Properties.Settings.Default.ShowInternalIds;
		}

		/// <summary>
		/// Specifies the components that the extender provides properties for.
		/// </summary>
		/// <param name="extendee">The Object to receive the extender properties.</param>
		/// <returns>True if this object can provide extender properties to the specified object; otherwise, false.</returns>
		public bool CanExtend(object extendee)
		{
			// Every object is offered the property, though only Controls reach the setters.
			return true;
		}

		/// <summary>
		/// Sets or resets the value of the IsInternalIdControl property for a control.
		/// </summary>
		/// <param name="control">The control to set the property value for.</param>
		/// <param name="isIdControl">True to set the IsInternalIdControl property value to true; otherwise false.</param>
		[UsedImplicitly]
		public void SetIsInternalIdControl(Control control, bool isIdControl)
		{
			controller.SetIsInternalIdControl(control, isIdControl);
		}

		/// <summary>
		/// Gets the value of the IsInternalIdControl property for a control.
		/// </summary>
		/// <param name="control">The control to get the property value for.</param>
		/// <returns>
		/// True if the IsInternalIdControl property is true; otherwise false.
		/// </returns>
		[UsedImplicitly]
		public bool GetIsInternalIdControl(Control control)
		{
			return controller.GetIsInternalIdControl(control);
		}

		public void BeginInit()
		{
		}

		/// <summary>
		/// Hiding happens only here, after the designer code has set all flags, so controls marked
		/// later are not hidden.
		/// </summary>
		public void EndInit()
		{
			controller.ShowHideControls();
		}
	}
}
