/*
 * Hosts a DbSelectionControl on a ToolStrip or StatusStrip by creating the control inside the base
 * constructor call. Several of the control's properties are exposed as pass-throughs, and font
 * changes on the host are forwarded to the hosted control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using JetBrains.Annotations;

namespace Garvanor.Controls.Db
{
    /// <summary>
    /// Database connection selection drop-down control designed for embedding within a <see cref="ToolStrip"/>
    /// </summary>
    [DesignerCategory( "code" )]
    [ToolStripItemDesignerAvailability( ToolStripItemDesignerAvailability.StatusStrip | ToolStripItemDesignerAvailability.ToolStrip )]
    public class DbSelectionControlHost : ToolStripControlHost
    {
        /// <summary>
        /// Gets the DB selection control inside this host
        /// </summary>
        [JetBrains.Annotations.NotNull]
        public DbSelectionControl DbSelectionControl => (DbSelectionControl) Control;

        public override Font Font {
            get => base.Font;
            set
            {
                // Setting the host's font alone does not reach the hosted control here, so the
                // font is copied to it whenever a control is hosted.
                base.Font = value;
                if ( Control != null )
                    Control.Font = value;
            }
        }

        public bool AutoHideDropdown {
            // Reads and writes go straight to the hosted control; the host keeps no copy of the
            // value.
            get => DbSelectionControl.AutoHideDropdown;
            set => DbSelectionControl.AutoHideDropdown = value;
        }

        /// <inheritdoc cref="DbSelectionControl.DropdownVisible"/>
        public bool DropdownVisible {
            get => DbSelectionControl.DropdownVisible;
            set => DbSelectionControl.DropdownVisible = value;
        }

        /// <inheritdoc cref="DbSelectionControl.AutoSetSelectedConnection"/>
        public bool AutoSetSelectedConnection {
            get => DbSelectionControl.AutoSetSelectedConnection;
            set => DbSelectionControl.AutoSetSelectedConnection = value;
        }

        public DbSelectionControlHost() : base( CreateControlInstance() )
        {

        }

        /// <summary>
        /// Static because it runs as the base constructor argument, before the host instance
        /// exists; the control gets a fixed 200x32 size with AutoSize off.
        /// </summary>
        private static Control CreateControlInstance()
        {
            var control = new DbSelectionControl
            {
                AutoSize = false,
                Width = 200,
                Height = 32
            };
            // Keeps the control's default font family but sets it to 8 points for the strip.
            control.Font = new Font( control.Font.FontFamily, 8.0f );
            return control;
        }

        protected override void OnSubscribeControlEvents( Control control )
        {
            base.OnSubscribeControlEvents(control);
        }

        protected override void OnUnsubscribeControlEvents( Control control )
        {
            base.OnUnsubscribeControlEvents(control);
        }
    }
}
