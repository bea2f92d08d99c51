using System.ComponentModel;

using DevExpress.XtraEditors;

using Qualara.Common;

using static NorveRel.CommonModels.Maps;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// Displays the properties of a single interval
	/// </summary>
	[Description("Displays the properties of a single interval")]
	public partial class IntervalBoxControl : DevExpress.XtraEditors.XtraUserControl
	{
		#region user properties
		/// <summary>
		/// The distance unit for the interval coordinates; affects formatting
		/// </summary>
		[Description("The distance unit for the interval coordinates; affects formatting"), DefaultValue(DistanceUnitTypes.BP_DU)]
		public DistanceUnitTypes DistanceUnit
		{
			get { return distanceUnit; }
			set
			{
				distanceUnit = value;
				switch (value)
				{
					// Base pairs are shown as whole numbers; centimorgans keep three decimals.
					case DistanceUnitTypes.BP_DU: format = "{0:N0} bp"; break;
					case DistanceUnitTypes.CM_DU: format = "{0:N3} cM"; break;
					default: format = "{0:N0}"; break;
				}

				// Redisplays the current interval in the new unit's format.
				ShowDataSource();
			}
		}
		/// <summary>
		/// The distance unit for the interval coordinates; affects formatting
		/// </summary>
		private DistanceUnitTypes distanceUnit;



		/// <summary>
		/// The title at the top of the box
		/// </summary>
		[Description("The title at the top of the box"), DefaultValue("")]
		public string Title
		{
			get { return groupBoxMain.Text; }
			set { groupBoxMain.Text = value; }
		}

		/// <summary>
		/// The number format for integers in the descriptions; different for bp and cM.
		/// </summary>
		private string format;

		#endregion



		/// <summary>
		/// The interval to show, as a double-based IntervalD
		/// </summary>
		[Description("The interval to show"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IntervalD DataSource
		{
			get { return dataSource; }
			set { dataSource = value; ShowDataSource(); }
		}

		private IntervalD dataSource;

		/// <summary>
		/// The interval to show, converted to interger coordinates
		/// </summary>
		[Description("The interval to show, converted to interger coordinates"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Interval Interval
		{
			get
			{
				if (dataSource != null)
				{
					// Uses Right rather than End; the casts truncate toward zero.
					return new Interval((int)dataSource.Start, (int)dataSource.Right);
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					// Integer intervals are taken as base coordinates.
					DistanceUnit = DistanceUnitTypes.BP_DU;
					DataSource = value.ToIntervalD();
				}
				else
				{
					DataSource = null;
				}
			}
		}


		/// <summary>
		/// create the control
		/// </summary>
		public IntervalBoxControl()
		{
			InitializeComponent();
			dataSource = null;
			// Set through the property so the format string is built. This must follow
			// InitializeComponent because the setter writes to the text boxes.
			DistanceUnit = DistanceUnitTypes.BP_DU;
		}

		/// <summary>
		/// Sets the displayed data in the start/end/length controls based on the interval and distance unit
		/// </summary>
		private void ShowDataSource()
		{
			// A missing or invalid interval leaves all three fields blank.
			if (dataSource == null || !dataSource.IsValid)
			{
				textBoxStart.Text = "";
				textBoxEnd.Text = "";
				textBoxLength.Text = "";
			}
			else
			{
				double theLength = dataSource.Length;
				double theStart = dataSource.Start;
				double theEnd = dataSource.End;
				// Base positions are shown one-based and the length counts both ends. Example:
				// Start 0 and End 9 show as 1 bp and 10 bp. Centimorgans are shown unshifted.
				if (distanceUnit == DistanceUnitTypes.BP_DU)
				{
					theStart += 1;
					theEnd += 1;
					theLength += 1;
				}
				textBoxStart.Text = string.Format(format, theStart);
				textBoxEnd.Text = string.Format(format, theEnd);
				textBoxLength.Text = string.Format(format, theLength);
			}
		}
	}
}
