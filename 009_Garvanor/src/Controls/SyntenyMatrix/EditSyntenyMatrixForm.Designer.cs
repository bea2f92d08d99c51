namespace Garvanor.Controls.SyntenyMatrix
{
	partial class EditSyntenyMatrixForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.groupBoxH = new System.Windows.Forms.GroupBox();
            this.synMatEditMapNameControlH = new Garvanor.Controls.SyntenyMatrix.SynMatEditMapNameControl();
            this.groupBoxV = new System.Windows.Forms.GroupBox();
            this.synMatEditMapNameControlV = new Garvanor.Controls.SyntenyMatrix.SynMatEditMapNameControl();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonColor = new System.Windows.Forms.Button();
            this.layoutAxes = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxH.SuspendLayout();
            this.groupBoxV.SuspendLayout();
            this.layoutAxes.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxH
            // 
            this.groupBoxH.Controls.Add(this.synMatEditMapNameControlH);
            this.groupBoxH.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxH.Location = new System.Drawing.Point(3, 3);
            this.groupBoxH.Name = "groupBoxH";
            this.groupBoxH.Size = new System.Drawing.Size(215, 417);
            this.groupBoxH.TabIndex = 2;
            this.groupBoxH.TabStop = false;
            this.groupBoxH.Text = "Horizontal Axis";
            // 
            // synMatEditMapNameControlH
            // 
            this.synMatEditMapNameControlH.Dock = System.Windows.Forms.DockStyle.Fill;
            this.synMatEditMapNameControlH.Location = new System.Drawing.Point(3, 17);
            this.synMatEditMapNameControlH.Name = "synMatEditMapNameControlH";
            this.synMatEditMapNameControlH.Size = new System.Drawing.Size(209, 397);
            this.synMatEditMapNameControlH.TabIndex = 0;
            // 
            // groupBoxV
            // 
            this.groupBoxV.Controls.Add(this.synMatEditMapNameControlV);
            this.groupBoxV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxV.Location = new System.Drawing.Point(224, 3);
            this.groupBoxV.Name = "groupBoxV";
            this.groupBoxV.Size = new System.Drawing.Size(215, 417);
            this.groupBoxV.TabIndex = 3;
            this.groupBoxV.TabStop = false;
            this.groupBoxV.Text = "Vertical Axis";
            // 
            // synMatEditMapNameControlV
            // 
            this.synMatEditMapNameControlV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.synMatEditMapNameControlV.Location = new System.Drawing.Point(3, 17);
            this.synMatEditMapNameControlV.Name = "synMatEditMapNameControlV";
            this.synMatEditMapNameControlV.Size = new System.Drawing.Size(209, 397);
            this.synMatEditMapNameControlV.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(295, 443);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(376, 443);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonColor
            // 
            this.buttonColor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonColor.Location = new System.Drawing.Point(12, 443);
            this.buttonColor.Name = "buttonColor";
            this.buttonColor.Size = new System.Drawing.Size(121, 23);
            this.buttonColor.TabIndex = 6;
            this.buttonColor.Text = "Point Color...";
            this.buttonColor.UseVisualStyleBackColor = true;
            this.buttonColor.Click += new System.EventHandler(this.buttonColor_Click);
            // 
            // layoutAxes
            // 
            this.layoutAxes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutAxes.ColumnCount = 2;
            this.layoutAxes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutAxes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutAxes.Controls.Add(this.groupBoxV, 1, 0);
            this.layoutAxes.Controls.Add(this.groupBoxH, 0, 0);
            this.layoutAxes.Location = new System.Drawing.Point(12, 12);
            this.layoutAxes.Name = "layoutAxes";
            this.layoutAxes.RowCount = 1;
            this.layoutAxes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutAxes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 430F));
            this.layoutAxes.Size = new System.Drawing.Size(442, 423);
            this.layoutAxes.TabIndex = 7;
            // 
            // EditSyntenyMatrixForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(462, 473);
            this.Controls.Add(this.layoutAxes);
            this.Controls.Add(this.buttonColor);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Name = "EditSyntenyMatrixForm";
            this.ShowIcon = false;
            this.Text = "Edit Synteny Matrix";
            this.groupBoxH.ResumeLayout(false);
            this.groupBoxV.ResumeLayout(false);
            this.layoutAxes.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#endregion

		private Garvanor.Controls.SyntenyMatrix.SynMatEditMapNameControl synMatEditMapNameControlH;
		private Garvanor.Controls.SyntenyMatrix.SynMatEditMapNameControl synMatEditMapNameControlV;
		private System.Windows.Forms.GroupBox groupBoxH;
		private System.Windows.Forms.GroupBox groupBoxV;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonColor;
		private System.Windows.Forms.TableLayoutPanel layoutAxes;
	}
}
