namespace Torlalor.FaultViewer.FaultApplicationController
{
    partial class FaultViewerUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FaultViewerUI));
            this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripBtnResetAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripBtnRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripBtnSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripBtnPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ComboVendorList = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ComboConnectSetting = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripBtnAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripBtnTraining = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripBtnHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.StatusLabel_Msg = new System.Windows.Forms.ToolStripStatusLabel();
            this.StatusLabelFaultReadingTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.StatusLabel_AdapterInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabCtlDevices = new System.Windows.Forms.TabControl();
            this.tabJ1939 = new System.Windows.Forms.TabPage();
            this.j1939ErrorText = new System.Windows.Forms.Label();
            this.J1939Grid = new Xceed.Grid.GridControl();
            this.dataRowTemplate1 = new Xceed.Grid.DataRow();
            this.groupByRow1 = new Xceed.Grid.GroupByRow();
            this.columnManagerRow1 = new Xceed.Grid.ColumnManagerRow();
            this.tabJ1708 = new System.Windows.Forms.TabPage();
            this.j1708ErrorText = new System.Windows.Forms.Label();
            this.J1708Grid = new Xceed.Grid.GridControl();
            this.dataRowTemplate2 = new Xceed.Grid.DataRow();
            this.groupByRow2 = new Xceed.Grid.GroupByRow();
            this.columnManagerRow2 = new Xceed.Grid.ColumnManagerRow();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolStripContainer.ContentPanel.SuspendLayout();
            this.toolStripContainer.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.statusBar.SuspendLayout();
            this.tabCtlDevices.SuspendLayout();
            this.tabJ1939.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.J1939Grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).BeginInit();
            this.tabJ1708.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.J1708Grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow2)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStripContainer
            // 
            this.toolStripContainer.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer.ContentPanel
            // 
            this.toolStripContainer.ContentPanel.Controls.Add(this.toolStrip);
            resources.ApplyResources(this.toolStripContainer.ContentPanel, "toolStripContainer.ContentPanel");
            resources.ApplyResources(this.toolStripContainer, "toolStripContainer");
            this.toolStripContainer.LeftToolStripPanelVisible = false;
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.RightToolStripPanelVisible = false;
            // 
            // toolStrip
            // 
            this.toolStrip.ImageScalingSize = new System.Drawing.Size(64, 64);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnResetAll,
            this.toolStripBtnRefresh,
            this.toolStripBtnSave,
            this.toolStripBtnPrint,
            this.toolStripSeparator1,
            this.ComboVendorList,
            this.toolStripSeparator2,
            this.ComboConnectSetting,
            this.toolStripBtnAbout,
            this.toolStripBtnTraining,
            this.toolStripBtnHelp});
            this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Stretch = true;
            // 
            // toolStripBtnResetAll
            // 
            this.toolStripBtnResetAll.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.toolStripBtnResetAll, "toolStripBtnResetAll");
            this.toolStripBtnResetAll.Name = "toolStripBtnResetAll";
            this.toolStripBtnResetAll.Click += new System.EventHandler(this.toolStripBtnResetAll_Click);
            // 
            // toolStripBtnRefresh
            // 
            resources.ApplyResources(this.toolStripBtnRefresh, "toolStripBtnRefresh");
            this.toolStripBtnRefresh.Name = "toolStripBtnRefresh";
            this.toolStripBtnRefresh.Click += new System.EventHandler(this.toolStripBtnRefresh_Click);
            // 
            // toolStripBtnSave
            // 
            resources.ApplyResources(this.toolStripBtnSave, "toolStripBtnSave");
            this.toolStripBtnSave.Name = "toolStripBtnSave";
            this.toolStripBtnSave.Click += new System.EventHandler(this.toolStripBtnSave_Click);
            // 
            // toolStripBtnPrint
            // 
            resources.ApplyResources(this.toolStripBtnPrint, "toolStripBtnPrint");
            this.toolStripBtnPrint.Name = "toolStripBtnPrint";
            this.toolStripBtnPrint.Click += new System.EventHandler(this.toolStripBtnPrint_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // ComboVendorList
            // 
            this.ComboVendorList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.ComboVendorList, "ComboVendorList");
            this.ComboVendorList.Name = "ComboVendorList";
            this.ComboVendorList.SelectedIndexChanged += new System.EventHandler(this.ComboVendorList_SelectedIndexChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // ComboConnectSetting
            // 
            this.ComboConnectSetting.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.ComboConnectSetting, "ComboConnectSetting");
            this.ComboConnectSetting.Name = "ComboConnectSetting";
            this.ComboConnectSetting.SelectedIndexChanged += new System.EventHandler(this.ComboConnectSetting_SelectedIndexChanged);
            // 
            // toolStripBtnAbout
            // 
            this.toolStripBtnAbout.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.toolStripBtnAbout, "toolStripBtnAbout");
            this.toolStripBtnAbout.Name = "toolStripBtnAbout";
            this.toolStripBtnAbout.Click += new System.EventHandler(this.toolStripBtnAbout_Click);
            // 
            // toolStripBtnTraining
            // 
            this.toolStripBtnTraining.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.toolStripBtnTraining, "toolStripBtnTraining");
            this.toolStripBtnTraining.Name = "toolStripBtnTraining";
            this.toolStripBtnTraining.Click += new System.EventHandler(this.toolStripBtnTraining_Click);
            // 
            // toolStripBtnHelp
            // 
            this.toolStripBtnHelp.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            resources.ApplyResources(this.toolStripBtnHelp, "toolStripBtnHelp");
            this.toolStripBtnHelp.Name = "toolStripBtnHelp";
            this.toolStripBtnHelp.Click += new System.EventHandler(this.toolStripBtnHelp_Click);
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.StatusLabel_Msg,
            this.StatusLabelFaultReadingTime,
            this.statusProgressBar,
            this.StatusLabel_AdapterInfo});
            resources.ApplyResources(this.statusBar, "statusBar");
            this.statusBar.Name = "statusBar";
            this.statusBar.ShowItemToolTips = true;
            this.statusBar.SizingGrip = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // StatusLabel_Msg
            // 
            this.StatusLabel_Msg.Name = "StatusLabel_Msg";
            resources.ApplyResources(this.StatusLabel_Msg, "StatusLabel_Msg");
            this.StatusLabel_Msg.Spring = true;
            // 
            // StatusLabelFaultReadingTime
            // 
            this.StatusLabelFaultReadingTime.Name = "StatusLabelFaultReadingTime";
            resources.ApplyResources(this.StatusLabelFaultReadingTime, "StatusLabelFaultReadingTime");
            // 
            // statusProgressBar
            // 
            this.statusProgressBar.Name = "statusProgressBar";
            resources.ApplyResources(this.statusProgressBar, "statusProgressBar");
            this.statusProgressBar.Step = 1;
            this.statusProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // StatusLabel_AdapterInfo
            // 
            this.StatusLabel_AdapterInfo.Name = "StatusLabel_AdapterInfo";
            resources.ApplyResources(this.StatusLabel_AdapterInfo, "StatusLabel_AdapterInfo");
            // 
            // tabCtlDevices
            // 
            this.tabCtlDevices.Controls.Add(this.tabJ1939);
            this.tabCtlDevices.Controls.Add(this.tabJ1708);
            resources.ApplyResources(this.tabCtlDevices, "tabCtlDevices");
            this.tabCtlDevices.Name = "tabCtlDevices";
            this.tabCtlDevices.SelectedIndex = 0;
            this.tabCtlDevices.SelectedIndexChanged += new System.EventHandler(this.tabCtlDevices_SelectedIndexChanged);
            // 
            // tabJ1939
            // 
            resources.ApplyResources(this.tabJ1939, "tabJ1939");
            this.tabJ1939.BackColor = System.Drawing.Color.White;
            this.tabJ1939.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabJ1939.Controls.Add(this.j1939ErrorText);
            this.tabJ1939.Controls.Add(this.J1939Grid);
            this.tabJ1939.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tabJ1939.Name = "tabJ1939";
            // 
            // j1939ErrorText
            // 
            resources.ApplyResources(this.j1939ErrorText, "j1939ErrorText");
            this.j1939ErrorText.Name = "j1939ErrorText";
            // 
            // J1939Grid
            // 
            this.J1939Grid.AllowCellNavigation = false;
            this.J1939Grid.DataRowTemplate = this.dataRowTemplate1;
            resources.ApplyResources(this.J1939Grid, "J1939Grid");
            this.J1939Grid.FixedHeaderRows.Add(this.groupByRow1);
            this.J1939Grid.FixedHeaderRows.Add(this.columnManagerRow1);
            this.J1939Grid.Name = "J1939Grid";
            this.J1939Grid.ShowFocusRectangle = true;
            this.J1939Grid.UIStyle = Xceed.UI.UIStyle.System;
            // 
            // tabJ1708
            // 
            resources.ApplyResources(this.tabJ1708, "tabJ1708");
            this.tabJ1708.BackColor = System.Drawing.Color.White;
            this.tabJ1708.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabJ1708.Controls.Add(this.j1708ErrorText);
            this.tabJ1708.Controls.Add(this.J1708Grid);
            this.tabJ1708.Name = "tabJ1708";
            // 
            // j1708ErrorText
            // 
            resources.ApplyResources(this.j1708ErrorText, "j1708ErrorText");
            this.j1708ErrorText.Name = "j1708ErrorText";
            // 
            // J1708Grid
            // 
            this.J1708Grid.AllowCellNavigation = false;
            this.J1708Grid.DataRowTemplate = this.dataRowTemplate2;
            resources.ApplyResources(this.J1708Grid, "J1708Grid");
            this.J1708Grid.FixedHeaderRows.Add(this.groupByRow2);
            this.J1708Grid.Name = "J1708Grid";
            this.J1708Grid.UIStyle = Xceed.UI.UIStyle.System;
            // 
            // FaultViewerUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabCtlDevices);
            this.Controls.Add(this.toolStripContainer);
            this.Controls.Add(this.statusBar);
            this.Name = "FaultViewerUI";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FaultViewerUI_FormClosed);
            this.Activated += new System.EventHandler(this.FaultViewerUI_Activated);
            this.Load += new System.EventHandler(this.FaultViewerUI_Load);
            this.toolStripContainer.ContentPanel.ResumeLayout(false);
            this.toolStripContainer.ContentPanel.PerformLayout();
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.tabCtlDevices.ResumeLayout(false);
            this.tabJ1939.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.J1939Grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow1)).EndInit();
            this.tabJ1708.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.J1708Grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataRowTemplate2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.columnManagerRow2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripMenuItem toolStripBtnRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripComboBox ComboVendorList;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripComboBox ComboConnectSetting;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel_Msg;
        private System.Windows.Forms.ToolStripProgressBar statusProgressBar;
        private System.Windows.Forms.ToolStripContainer toolStripContainer;
        private System.Windows.Forms.TabControl tabCtlDevices;
        private System.Windows.Forms.TabPage tabJ1939;
        private System.Windows.Forms.TabPage tabJ1708;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel_AdapterInfo;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabelFaultReadingTime;
        private Xceed.Grid.GridControl J1939Grid;
        private Xceed.Grid.DataRow dataRowTemplate1;
        private Xceed.Grid.GroupByRow groupByRow1;
        private Xceed.Grid.ColumnManagerRow columnManagerRow1;
        private Xceed.Grid.GridControl J1708Grid;
        private Xceed.Grid.DataRow dataRowTemplate2;
        private Xceed.Grid.GroupByRow groupByRow2;
        private Xceed.Grid.ColumnManagerRow columnManagerRow2;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripBtnSave;
        private System.Windows.Forms.ToolStripMenuItem toolStripBtnPrint;
        private System.Windows.Forms.ToolStripMenuItem toolStripBtnResetAll;
        private System.Windows.Forms.ToolStripMenuItem toolStripBtnAbout;
        private System.Windows.Forms.ToolStripMenuItem toolStripBtnHelp;
        private System.Windows.Forms.Label j1939ErrorText;
        private System.Windows.Forms.Label j1708ErrorText;
        private System.Windows.Forms.ToolStripMenuItem toolStripBtnTraining;
    }
}
