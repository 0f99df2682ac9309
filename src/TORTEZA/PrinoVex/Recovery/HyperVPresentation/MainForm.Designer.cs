namespace TORTEZA.PrinoVex.Recovery.HyperVPresentation
{
    partial class MainForm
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
            this.ButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.OpenButton = new System.Windows.Forms.Button();
            this.ScanButton = new System.Windows.Forms.Button();
            this.RecoverButton = new System.Windows.Forms.Button();
            this.StopButton = new System.Windows.Forms.Button();
            this.PartitionListView = new System.Windows.Forms.ListView();
            this.PartitionNameColumn = new System.Windows.Forms.ColumnHeader();
            this.PartitionTypeColumn = new System.Windows.Forms.ColumnHeader();
            this.PartitionSizeColumn = new System.Windows.Forms.ColumnHeader();
            this.BrowserSplitContainer = new System.Windows.Forms.SplitContainer();
            this.FolderTreeView = new System.Windows.Forms.TreeView();
            this.FileListView = new System.Windows.Forms.ListView();
            this.FileNameColumn = new System.Windows.Forms.ColumnHeader();
            this.FileSizeColumn = new System.Windows.Forms.ColumnHeader();
            this.FileCreatedColumn = new System.Windows.Forms.ColumnHeader();
            this.FileModifiedColumn = new System.Windows.Forms.ColumnHeader();
            this.FileAccessedColumn = new System.Windows.Forms.ColumnHeader();
            this.FileDeletedColumn = new System.Windows.Forms.ColumnHeader();
            this.StatusStrip = new System.Windows.Forms.StatusStrip();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.ScanProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.ElapsedTimeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.ButtonPanel.SuspendLayout();
            this.BrowserSplitContainer.Panel1.SuspendLayout();
            this.BrowserSplitContainer.Panel2.SuspendLayout();
            this.BrowserSplitContainer.SuspendLayout();
            this.StatusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Controls.Add(this.OpenButton);
            this.ButtonPanel.Controls.Add(this.ScanButton);
            this.ButtonPanel.Controls.Add(this.RecoverButton);
            this.ButtonPanel.Controls.Add(this.StopButton);
            this.ButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Size = new System.Drawing.Size(784, 32);
            this.ButtonPanel.TabIndex = 0;
            // 
            // OpenButton
            // 
            this.OpenButton.Name = "OpenButton";
            this.OpenButton.Size = new System.Drawing.Size(90, 25);
            this.OpenButton.TabIndex = 0;
            this.OpenButton.Text = "Open";
            this.OpenButton.Click += new System.EventHandler(this.OpenButton_Click);
            // 
            // ScanButton
            // 
            this.ScanButton.Name = "ScanButton";
            this.ScanButton.Size = new System.Drawing.Size(90, 25);
            this.ScanButton.TabIndex = 1;
            this.ScanButton.Text = "Scan";
            this.ScanButton.Click += new System.EventHandler(this.ScanButton_Click);
            // 
            // RecoverButton
            // 
            this.RecoverButton.Name = "RecoverButton";
            this.RecoverButton.Size = new System.Drawing.Size(90, 25);
            this.RecoverButton.TabIndex = 2;
            this.RecoverButton.Text = "Recover";
            this.RecoverButton.Click += new System.EventHandler(this.RecoverButton_Click);
            // 
            // StopButton
            // 
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(90, 25);
            this.StopButton.TabIndex = 3;
            this.StopButton.Text = "Stop";
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // PartitionListView
            // 
            this.PartitionListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.PartitionNameColumn,
            this.PartitionTypeColumn,
            this.PartitionSizeColumn});
            this.PartitionListView.Dock = System.Windows.Forms.DockStyle.Top;
            this.PartitionListView.FullRowSelect = true;
            this.PartitionListView.HideSelection = false;
            this.PartitionListView.MultiSelect = false;
            this.PartitionListView.Name = "PartitionListView";
            this.PartitionListView.Size = new System.Drawing.Size(784, 110);
            this.PartitionListView.TabIndex = 1;
            this.PartitionListView.View = System.Windows.Forms.View.Details;
            // 
            // PartitionNameColumn
            // 
            this.PartitionNameColumn.Text = "Partition";
            this.PartitionNameColumn.Width = 150;
            // 
            // PartitionTypeColumn
            // 
            this.PartitionTypeColumn.Text = "Type";
            this.PartitionTypeColumn.Width = 150;
            // 
            // PartitionSizeColumn
            // 
            this.PartitionSizeColumn.Text = "Size";
            this.PartitionSizeColumn.Width = 150;
            // 
            // BrowserSplitContainer
            // 
            this.BrowserSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BrowserSplitContainer.Name = "BrowserSplitContainer";
            this.BrowserSplitContainer.Panel1.Controls.Add(this.FolderTreeView);
            this.BrowserSplitContainer.Panel2.Controls.Add(this.FileListView);
            this.BrowserSplitContainer.Size = new System.Drawing.Size(784, 397);
            this.BrowserSplitContainer.SplitterDistance = 250;
            this.BrowserSplitContainer.TabIndex = 2;
            // 
            // FolderTreeView
            // 
            this.FolderTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FolderTreeView.HideSelection = false;
            this.FolderTreeView.Name = "FolderTreeView";
            this.FolderTreeView.TabIndex = 0;
            this.FolderTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.FolderTreeView_AfterSelect);
            // 
            // FileListView
            // 
            this.FileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.FileNameColumn,
            this.FileSizeColumn,
            this.FileCreatedColumn,
            this.FileModifiedColumn,
            this.FileAccessedColumn,
            this.FileDeletedColumn});
            this.FileListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FileListView.FullRowSelect = true;
            this.FileListView.HideSelection = false;
            this.FileListView.Name = "FileListView";
            this.FileListView.TabIndex = 0;
            this.FileListView.View = System.Windows.Forms.View.Details;
            // 
            // FileNameColumn
            // 
            this.FileNameColumn.Text = "Name";
            this.FileNameColumn.Width = 140;
            // 
            // FileSizeColumn
            // 
            this.FileSizeColumn.Text = "Size";
            this.FileSizeColumn.Width = 70;
            // 
            // FileCreatedColumn
            // 
            this.FileCreatedColumn.Text = "Created";
            this.FileCreatedColumn.Width = 130;
            // 
            // FileModifiedColumn
            // 
            this.FileModifiedColumn.Text = "Modified";
            this.FileModifiedColumn.Width = 130;
            // 
            // FileAccessedColumn
            // 
            this.FileAccessedColumn.Text = "Accessed";
            this.FileAccessedColumn.Width = 130;
            // 
            // FileDeletedColumn
            // 
            this.FileDeletedColumn.Text = "Deleted";
            this.FileDeletedColumn.Width = 60;
            // 
            // StatusStrip
            // 
            this.StatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel,
            this.ScanProgressBar,
            this.ElapsedTimeLabel});
            this.StatusStrip.Name = "StatusStrip";
            this.StatusStrip.TabIndex = 3;
            // 
            // StatusLabel
            // 
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Spring = true;
            this.StatusLabel.Text = "Open a VHD file.";
            this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ScanProgressBar
            // 
            this.ScanProgressBar.Name = "ScanProgressBar";
            this.ScanProgressBar.Size = new System.Drawing.Size(150, 16);
            // 
            // ElapsedTimeLabel
            // 
            this.ElapsedTimeLabel.Name = "ElapsedTimeLabel";
            this.ElapsedTimeLabel.Text = "00:00:00";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.BrowserSplitContainer);
            this.Controls.Add(this.PartitionListView);
            this.Controls.Add(this.ButtonPanel);
            this.Controls.Add(this.StatusStrip);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrinoVex Hyper-V Recovery";
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.ButtonPanel.ResumeLayout(false);
            this.BrowserSplitContainer.Panel1.ResumeLayout(false);
            this.BrowserSplitContainer.Panel2.ResumeLayout(false);
            this.BrowserSplitContainer.ResumeLayout(false);
            this.StatusStrip.ResumeLayout(false);
            this.StatusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel ButtonPanel;
        private System.Windows.Forms.Button OpenButton;
        private System.Windows.Forms.Button ScanButton;
        private System.Windows.Forms.Button RecoverButton;
        private System.Windows.Forms.Button StopButton;
        private System.Windows.Forms.ListView PartitionListView;
        private System.Windows.Forms.ColumnHeader PartitionNameColumn;
        private System.Windows.Forms.ColumnHeader PartitionTypeColumn;
        private System.Windows.Forms.ColumnHeader PartitionSizeColumn;
        private System.Windows.Forms.SplitContainer BrowserSplitContainer;
        private System.Windows.Forms.TreeView FolderTreeView;
        private System.Windows.Forms.ListView FileListView;
        private System.Windows.Forms.ColumnHeader FileNameColumn;
        private System.Windows.Forms.ColumnHeader FileSizeColumn;
        private System.Windows.Forms.ColumnHeader FileCreatedColumn;
        private System.Windows.Forms.ColumnHeader FileModifiedColumn;
        private System.Windows.Forms.ColumnHeader FileAccessedColumn;
        private System.Windows.Forms.ColumnHeader FileDeletedColumn;
        private System.Windows.Forms.StatusStrip StatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
        private System.Windows.Forms.ToolStripProgressBar ScanProgressBar;
        private System.Windows.Forms.ToolStripStatusLabel ElapsedTimeLabel;
    }
}
