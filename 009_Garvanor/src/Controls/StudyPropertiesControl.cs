/*
 * Shows one study's details in read-only editors inside a "Study" group, with a spinner overlay
 * that SetBusy turns on and off. Initialize copies name, description, source, treatment, genotype
 * and both parents from the display details into the editors, and hides the treatment row when no
 * treatment is given. The male and female parent rows are grouped behind one feature item that
 * starts hidden and is handed to FeatureManager when that property is set. Initialize relies on
 * the constructor having built the editors and overlay first.
 */
using System.ComponentModel;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using JetBrains.Annotations;
using Garvanor.Config;
using Garvanor.Forms;
using Garvanor.IoC;

namespace Garvanor.Controls
{
	public class StudyPropertiesControl : DevExpress.XtraEditors.XtraUserControl
	{
		/// <summary>
		/// Returned by the parents feature item as both its Name and its Tag.
		/// </summary>
		public const string PARENTS_FEATURE_NAME = "Parents";
		private readonly TransparentSpinnerOverlay spinnerQualifiers;
		/// <summary>
		/// One visibility switch over the two parent labels and two parent text boxes, so they show
		/// or hide together.
		/// </summary>
		private readonly IFeatureItem parentsFeature;
		private IMapStage mapStage;
		private IMapItem mapItem;

		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.GroupControl groupControlStudy;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private DevExpress.XtraEditors.MemoEdit textBoxStudyDesc;
		private DevExpress.XtraEditors.LabelControl labelStudyName;
		private DevExpress.XtraEditors.LabelControl labelStudySource;
		private DevExpress.XtraEditors.LabelControl labelStudyTreatment;
		private DevExpress.XtraEditors.LabelControl labelStudyDescription;
		private DevExpress.XtraEditors.LabelControl labelStudyGenotype;
		private DevExpress.XtraEditors.LabelControl labelMaleParent;
		private DevExpress.XtraEditors.LabelControl labelFemaleParent;
		private DevExpress.XtraEditors.TextEdit textBoxStudyName;
		private DevExpress.XtraEditors.TextEdit textBoxSource;
		private DevExpress.XtraEditors.TextEdit textBoxTreatment;
		private DevExpress.XtraEditors.TextEdit textBoxGenotype;
		private DevExpress.XtraEditors.TextEdit textBoxMaleParent;
		private DevExpress.XtraEditors.TextEdit textBoxFemaleParent;

	    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	    [Browsable(false)]
	    public FeatureManager FeatureManager { get; set; }

		public StudyPropertiesControl()
		{
			InitializeComponent();
			// Created after InitializeComponent because it lies over the study group.
			spinnerQualifiers = GuiUtils.CreateSpinnerOverlay(groupControlStudy, this);
            // The parent rows stay hidden unless something later sets this item's Visible to true.
            parentsFeature = new ParentsFeatureItem(this);
            parentsFeature.Visible = false;
            // Starts hidden so the treatment row only appears once Initialize finds a non-empty
            // treatment.
            TreatmentVisible = false;
		}

		public void SetBusy(bool isBusy)
		{
			spinnerQualifiers.Visible = isBusy;
		}

		public void Initialize([NotNull] DisplayQtlAndMarkerDetails displayDetails, IMapStage mapStage)
		{
			// AutoWire runs before the FeatureManager null check below, so that check sees
			// whatever the call assigns.
			Hades.AutoWire(this);
			this.mapStage = mapStage;
			mapItem = displayDetails.MapItem;

		    if (FeatureManager != null)
		    {
                // Skipped when FeatureManager is null, and the parent rows then keep the hidden
                // state set in the constructor.
                FeatureManager.ConfigureFeature(this, parentsFeature, true);
		    }

			textBoxStudyName.Text = displayDetails.StudyName;
			textBoxStudyDesc.Text = displayDetails.StudyDescription;
            textBoxSource.Text = displayDetails.Source;
		    // A null or empty treatment hides the row and leaves the box's old text unchanged. For
		    // example, Treatment "" gives false, so no text is written and only the visibility
		    // changes.
		    bool treatmentVisibility = !string.IsNullOrEmpty(displayDetails.Treatment);
		    if (treatmentVisibility)
		    {
		        textBoxTreatment.Text = displayDetails.Treatment;
            }
		    TreatmentVisible = treatmentVisibility;
            textBoxGenotype.Text = displayDetails.Genotype;
            textBoxMaleParent.Text = displayDetails.MaleParent;
            textBoxFemaleParent.Text = displayDetails.FemaleParent;
		}

	    /// <summary>
	    /// The getter reads only the text box, while the setter keeps the label and the box in
	    /// step.
	    /// </summary>
	    private bool TreatmentVisible
	    {
	        get { return textBoxTreatment.Visible; }
	        set { labelStudyTreatment.Visible = textBoxTreatment.Visible = value; }
	    }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.groupControlStudy = new DevExpress.XtraEditors.GroupControl();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.textBoxStudyDesc = new DevExpress.XtraEditors.MemoEdit();
			this.labelStudyName = new DevExpress.XtraEditors.LabelControl();
			this.labelStudySource = new DevExpress.XtraEditors.LabelControl();
			this.labelStudyTreatment = new DevExpress.XtraEditors.LabelControl();
			this.labelStudyDescription = new DevExpress.XtraEditors.LabelControl();
			this.labelStudyGenotype = new DevExpress.XtraEditors.LabelControl();
			this.labelMaleParent = new DevExpress.XtraEditors.LabelControl();
			this.labelFemaleParent = new DevExpress.XtraEditors.LabelControl();
			this.textBoxStudyName = new DevExpress.XtraEditors.TextEdit();
			this.textBoxSource = new DevExpress.XtraEditors.TextEdit();
			this.textBoxTreatment = new DevExpress.XtraEditors.TextEdit();
			this.textBoxGenotype = new DevExpress.XtraEditors.TextEdit();
			this.textBoxMaleParent = new DevExpress.XtraEditors.TextEdit();
			this.textBoxFemaleParent = new DevExpress.XtraEditors.TextEdit();
			((System.ComponentModel.ISupportInitialize)(this.groupControlStudy)).BeginInit();
			this.groupControlStudy.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxStudyDesc.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxStudyName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxSource.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxTreatment.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxGenotype.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMaleParent.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxFemaleParent.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// groupControlStudy
			// 
			this.groupControlStudy.Controls.Add(this.tableLayoutPanel2);
			this.groupControlStudy.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupControlStudy.Location = new System.Drawing.Point(0, 0);
			this.groupControlStudy.Name = "groupControlStudy";
			this.groupControlStudy.Size = new System.Drawing.Size(575, 373);
			this.groupControlStudy.TabIndex = 197;
			this.groupControlStudy.Text = "Study";
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 5;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel2.Controls.Add(this.textBoxStudyDesc, 1, 3);
			this.tableLayoutPanel2.Controls.Add(this.labelStudyName, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.labelStudySource, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.labelStudyTreatment, 0, 2);
			this.tableLayoutPanel2.Controls.Add(this.labelStudyDescription, 0, 3);
			this.tableLayoutPanel2.Controls.Add(this.labelStudyGenotype, 3, 0);
			this.tableLayoutPanel2.Controls.Add(this.labelMaleParent, 3, 1);
			this.tableLayoutPanel2.Controls.Add(this.labelFemaleParent, 3, 2);
			this.tableLayoutPanel2.Controls.Add(this.textBoxStudyName, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.textBoxSource, 1, 1);
			this.tableLayoutPanel2.Controls.Add(this.textBoxTreatment, 1, 2);
			this.tableLayoutPanel2.Controls.Add(this.textBoxGenotype, 4, 0);
			this.tableLayoutPanel2.Controls.Add(this.textBoxMaleParent, 4, 1);
			this.tableLayoutPanel2.Controls.Add(this.textBoxFemaleParent, 4, 2);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(2, 21);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 4;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(571, 350);
			this.tableLayoutPanel2.TabIndex = 21;
			// 
			// textBoxStudyDesc
			// 
			this.tableLayoutPanel2.SetColumnSpan(this.textBoxStudyDesc, 4);
			this.textBoxStudyDesc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxStudyDesc.Location = new System.Drawing.Point(103, 81);
			this.textBoxStudyDesc.Name = "textBoxStudyDesc";
			this.textBoxStudyDesc.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxStudyDesc.Properties.ReadOnly = true;
			this.textBoxStudyDesc.Size = new System.Drawing.Size(465, 266);
			this.textBoxStudyDesc.TabIndex = 19;
			// 
			// labelStudyName
			// 
			this.labelStudyName.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelStudyName.Location = new System.Drawing.Point(35, 6);
			this.labelStudyName.Name = "labelStudyName";
			this.labelStudyName.Size = new System.Drawing.Size(62, 13);
			this.labelStudyName.TabIndex = 182;
			this.labelStudyName.Text = "Study Name:";
			// 
			// labelStudySource
			// 
			this.labelStudySource.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelStudySource.Location = new System.Drawing.Point(60, 32);
			this.labelStudySource.Name = "labelStudySource";
			this.labelStudySource.Size = new System.Drawing.Size(37, 13);
			this.labelStudySource.TabIndex = 183;
			this.labelStudySource.Text = "Source:";
			// 
			// labelStudyTreatment
			// 
			this.labelStudyTreatment.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelStudyTreatment.Location = new System.Drawing.Point(43, 58);
			this.labelStudyTreatment.Name = "labelStudyTreatment";
			this.labelStudyTreatment.Size = new System.Drawing.Size(54, 13);
			this.labelStudyTreatment.TabIndex = 184;
			this.labelStudyTreatment.Text = "Treatment:";
			// 
			// labelStudyDescription
			// 
			this.labelStudyDescription.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelStudyDescription.Location = new System.Drawing.Point(40, 207);
			this.labelStudyDescription.Name = "labelStudyDescription";
			this.labelStudyDescription.Size = new System.Drawing.Size(57, 13);
			this.labelStudyDescription.TabIndex = 185;
			this.labelStudyDescription.Text = "Description:";
			// 
			// labelStudyGenotype
			// 
			this.labelStudyGenotype.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelStudyGenotype.Location = new System.Drawing.Point(344, 6);
			this.labelStudyGenotype.Name = "labelStudyGenotype";
			this.labelStudyGenotype.Size = new System.Drawing.Size(51, 13);
			this.labelStudyGenotype.TabIndex = 186;
			this.labelStudyGenotype.Text = "Genotype:";
			// 
			// labelMaleParent
			// 
			this.labelMaleParent.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelMaleParent.Location = new System.Drawing.Point(334, 32);
			this.labelMaleParent.Name = "labelMaleParent";
			this.labelMaleParent.Size = new System.Drawing.Size(61, 13);
			this.labelMaleParent.TabIndex = 187;
			this.labelMaleParent.Text = "Male Parent:";
			// 
			// labelFemaleParent
			// 
			this.labelFemaleParent.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelFemaleParent.Location = new System.Drawing.Point(322, 58);
			this.labelFemaleParent.Name = "labelFemaleParent";
			this.labelFemaleParent.Size = new System.Drawing.Size(73, 13);
			this.labelFemaleParent.TabIndex = 188;
			this.labelFemaleParent.Text = "Female Parent:";
			// 
			// textBoxStudyName
			// 
			this.textBoxStudyName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxStudyName.Location = new System.Drawing.Point(103, 3);
			this.textBoxStudyName.Name = "textBoxStudyName";
			this.textBoxStudyName.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxStudyName.Properties.ReadOnly = true;
			this.textBoxStudyName.Size = new System.Drawing.Size(167, 22);
			this.textBoxStudyName.TabIndex = 13;
			// 
			// textBoxSource
			// 
			this.textBoxSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxSource.Location = new System.Drawing.Point(103, 29);
			this.textBoxSource.Name = "textBoxSource";
			this.textBoxSource.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxSource.Properties.ReadOnly = true;
			this.textBoxSource.Size = new System.Drawing.Size(167, 22);
			this.textBoxSource.TabIndex = 15;
			// 
			// textBoxTreatment
			// 
			this.textBoxTreatment.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxTreatment.Location = new System.Drawing.Point(103, 55);
			this.textBoxTreatment.Name = "textBoxTreatment";
			this.textBoxTreatment.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxTreatment.Properties.ReadOnly = true;
			this.textBoxTreatment.Size = new System.Drawing.Size(167, 22);
			this.textBoxTreatment.TabIndex = 17;
			// 
			// textBoxGenotype
			// 
			this.textBoxGenotype.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxGenotype.Location = new System.Drawing.Point(401, 3);
			this.textBoxGenotype.Name = "textBoxGenotype";
			this.textBoxGenotype.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxGenotype.Properties.ReadOnly = true;
			this.textBoxGenotype.Size = new System.Drawing.Size(167, 22);
			this.textBoxGenotype.TabIndex = 14;
			// 
			// textBoxMaleParent
			// 
			this.textBoxMaleParent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxMaleParent.Location = new System.Drawing.Point(401, 29);
			this.textBoxMaleParent.Name = "textBoxMaleParent";
			this.textBoxMaleParent.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxMaleParent.Properties.ReadOnly = true;
			this.textBoxMaleParent.Size = new System.Drawing.Size(167, 22);
			this.textBoxMaleParent.TabIndex = 16;
			// 
			// textBoxFemaleParent
			// 
			this.textBoxFemaleParent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxFemaleParent.Location = new System.Drawing.Point(401, 55);
			this.textBoxFemaleParent.Name = "textBoxFemaleParent";
			this.textBoxFemaleParent.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.textBoxFemaleParent.Properties.ReadOnly = true;
			this.textBoxFemaleParent.Size = new System.Drawing.Size(167, 22);
			this.textBoxFemaleParent.TabIndex = 18;
			// 
			// StudyPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupControlStudy);
			this.MinimumSize = new System.Drawing.Size(562, 373);
			this.Name = "StudyPropertiesControl";
			this.Size = new System.Drawing.Size(575, 373);
			((System.ComponentModel.ISupportInitialize)(this.groupControlStudy)).EndInit();
			this.groupControlStudy.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxStudyDesc.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxStudyName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxSource.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxTreatment.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxGenotype.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxMaleParent.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textBoxFemaleParent.Properties)).EndInit();
			this.ResumeLayout(false);
		}


	    #region class ParentsFeatureItem

        /// <summary>
        /// Adapts the parent rows of the owning control to IFeatureItem, reaching into its private
        /// controls.
        /// </summary>
        private class ParentsFeatureItem : IFeatureItem
        {
            private readonly StudyPropertiesControl parent;

            public ParentsFeatureItem(StudyPropertiesControl parent)
            {
                this.parent = parent;
            }

            public string Name
            {
                get { return PARENTS_FEATURE_NAME; }
            }

            public object Tag
            {
                get { return Name; }
            }

            public bool Visible
            {
                // Only the male label is read, which is valid because the setter always gives all
                // four controls the same value.
                get { return parent.labelMaleParent.Visible; }
                set
                {
                    parent.labelMaleParent.Visible
                        = parent.labelFemaleParent.Visible
                            = parent.textBoxMaleParent.Visible
                                = parent.textBoxFemaleParent.Visible = value;
                }
            }
        }

        #endregion
    }
}
