namespace TORTEZA.PrinoVex.Recovery.HyperVPresentation
{
    partial class RecoveryModeSelectionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecoveryModeSelectionForm));
            this.TableLayoutPanelAdvanceRecoveryMode = new System.Windows.Forms.TableLayoutPanel();
            this.RecoveryModeGroupBox = new System.Windows.Forms.GroupBox();
            this.AdvanceScanButton = new System.Windows.Forms.Button();
            this.QuickScanButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ScanInfoLabel = new System.Windows.Forms.Label();
            this.ButtonToolTipStrip = new System.Windows.Forms.ToolTip(this.components);
            this.TableLayoutPanelAdvanceRecoveryMode.SuspendLayout();
            this.RecoveryModeGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // TableLayoutPanelAdvanceRecoveryMode
            // 
            this.TableLayoutPanelAdvanceRecoveryMode.ColumnCount = 1;
            this.TableLayoutPanelAdvanceRecoveryMode.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanelAdvanceRecoveryMode.Controls.Add(this.RecoveryModeGroupBox, 0, 0);
            this.TableLayoutPanelAdvanceRecoveryMode.Controls.Add(this.panel1, 0, 1);
            this.TableLayoutPanelAdvanceRecoveryMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TableLayoutPanelAdvanceRecoveryMode.Location = new System.Drawing.Point(0, 0);
            this.TableLayoutPanelAdvanceRecoveryMode.Margin = new System.Windows.Forms.Padding(0);
            this.TableLayoutPanelAdvanceRecoveryMode.Name = "TableLayoutPanelAdvanceRecoveryMode";
            this.TableLayoutPanelAdvanceRecoveryMode.RowCount = 2;
            this.TableLayoutPanelAdvanceRecoveryMode.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 76.79325F));
            this.TableLayoutPanelAdvanceRecoveryMode.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 23.20675F));
            this.TableLayoutPanelAdvanceRecoveryMode.Size = new System.Drawing.Size(432, 128);
            this.TableLayoutPanelAdvanceRecoveryMode.TabIndex = 0;
            // 
            // RecoveryModeGroupBox
            // 
            this.RecoveryModeGroupBox.BackColor = System.Drawing.Color.Transparent;
            this.RecoveryModeGroupBox.BackgroundImage = global::TORTEZA.PrinoVex.Recovery.HyperVPresentation.Properties.Resources.back;
            this.RecoveryModeGroupBox.Controls.Add(this.AdvanceScanButton);
            this.RecoveryModeGroupBox.Controls.Add(this.QuickScanButton);
            this.RecoveryModeGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RecoveryModeGroupBox.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RecoveryModeGroupBox.Location = new System.Drawing.Point(0, 0);
            this.RecoveryModeGroupBox.Margin = new System.Windows.Forms.Padding(0);
            this.RecoveryModeGroupBox.Name = "RecoveryModeGroupBox";
            this.RecoveryModeGroupBox.Padding = new System.Windows.Forms.Padding(0);
            this.RecoveryModeGroupBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.RecoveryModeGroupBox.Size = new System.Drawing.Size(432, 98);
            this.RecoveryModeGroupBox.TabIndex = 1;
            this.RecoveryModeGroupBox.TabStop = false;
            this.RecoveryModeGroupBox.Text = "Select Recovery Mode";
            this.RecoveryModeGroupBox.MouseHover += new System.EventHandler(this.RecoveryModeGroupBox_MouseHover);
            // 
            // AdvanceScanButton
            // 
            this.AdvanceScanButton.AutoEllipsis = true;
            this.AdvanceScanButton.BackColor = System.Drawing.Color.Transparent;
            this.AdvanceScanButton.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AdvanceScanButton.ForeColor = System.Drawing.Color.MidnightBlue;
            this.AdvanceScanButton.Image = global::TORTEZA.PrinoVex.Recovery.HyperVPresentation.Properties.Resources.scan_advance;
            this.AdvanceScanButton.Location = new System.Drawing.Point(226, 30);
            this.AdvanceScanButton.Margin = new System.Windows.Forms.Padding(0);
            this.AdvanceScanButton.Name = "AdvanceScanButton";
            this.AdvanceScanButton.Size = new System.Drawing.Size(162, 44);
            this.AdvanceScanButton.TabIndex = 1;
            this.AdvanceScanButton.Tag = "Select this mode to recover data from major corruption(s) of VHD file(s).";
            this.AdvanceScanButton.Text = "Advance Scan";
            this.AdvanceScanButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.AdvanceScanButton.UseVisualStyleBackColor = false;
            this.AdvanceScanButton.MouseLeave += new System.EventHandler(this.AdvanceScanButton_MouseLeave);
            this.AdvanceScanButton.Click += new System.EventHandler(this.AdvanceScanButton_Click);
            this.AdvanceScanButton.MouseHover += new System.EventHandler(this.AdvanceScanButton_MouseHover);
            // 
            // QuickScanButton
            // 
            this.QuickScanButton.AutoEllipsis = true;
            this.QuickScanButton.BackColor = System.Drawing.Color.Transparent;
            this.QuickScanButton.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.QuickScanButton.ForeColor = System.Drawing.Color.MidnightBlue;
            this.QuickScanButton.Image = global::TORTEZA.PrinoVex.Recovery.HyperVPresentation.Properties.Resources.scan_quick;
            this.QuickScanButton.Location = new System.Drawing.Point(45, 30);
            this.QuickScanButton.Margin = new System.Windows.Forms.Padding(0);
            this.QuickScanButton.Name = "QuickScanButton";
            this.QuickScanButton.Size = new System.Drawing.Size(170, 44);
            this.QuickScanButton.TabIndex = 0;
            this.QuickScanButton.Tag = "Select this mode to recover data from minor corruption(s) of VHD file(s).";
            this.QuickScanButton.Text = "Quick Scan";
            this.QuickScanButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.QuickScanButton.UseVisualStyleBackColor = false;
            this.QuickScanButton.MouseLeave += new System.EventHandler(this.QuickScanButton_MouseLeave);
            this.QuickScanButton.Click += new System.EventHandler(this.QuickScanButton_Click);
            this.QuickScanButton.MouseHover += new System.EventHandler(this.QuickScanButton_MouseHover);
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::TORTEZA.PrinoVex.Recovery.HyperVPresentation.Properties.Resources.back3;
            this.panel1.Controls.Add(this.ScanInfoLabel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 98);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(432, 30);
            this.panel1.TabIndex = 2;
            // 
            // ScanInfoLabel
            // 
            this.ScanInfoLabel.AutoSize = true;
            this.ScanInfoLabel.BackColor = System.Drawing.Color.Transparent;
            this.ScanInfoLabel.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ScanInfoLabel.ForeColor = System.Drawing.Color.Snow;
            this.ScanInfoLabel.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.ScanInfoLabel.Location = new System.Drawing.Point(26, 10);
            this.ScanInfoLabel.Margin = new System.Windows.Forms.Padding(0);
            this.ScanInfoLabel.Name = "ScanInfoLabel";
            this.ScanInfoLabel.Size = new System.Drawing.Size(196, 13);
            this.ScanInfoLabel.TabIndex = 2;
            this.ScanInfoLabel.Text = "Please select recovery mode";
            this.ScanInfoLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // RecoveryModeSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(432, 128);
            this.Controls.Add(this.TableLayoutPanelAdvanceRecoveryMode);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecoveryModeSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrinoVex Hyper-V Recovery";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RecoveryModeSelectionForm_FormClosing);
            this.TableLayoutPanelAdvanceRecoveryMode.ResumeLayout(false);
            this.RecoveryModeGroupBox.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);        
            #endregion
        }
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanelAdvanceRecoveryMode;
        private System.Windows.Forms.GroupBox RecoveryModeGroupBox;
        private System.Windows.Forms.Button AdvanceScanButton;
        private System.Windows.Forms.Button QuickScanButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label ScanInfoLabel;
        private System.Windows.Forms.ToolTip ButtonToolTipStrip;
    }
}
