/*
 * A tray-resident Windows Forms window that sets the user's own Office Communicator status and
 * records how long chosen contacts spend in each status. Status changes start from four places:
 * the Update button, the minute timer, the service's StatusChanged event, and screen lock or
 * unlock messages. All of them go through UpdateStatus, which writes the combo-box choice into
 * CommunicatorService. Contact events come back through ContactChanged, which charges elapsed time
 * to each row's ContactDetail and redraws the ListView. While recording is on, tmrMonitor adds
 * time the same way. Export writes the rows to CSV. The Run registry value controls launch at
 * Windows start-up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using CalveNex.Tools.OfficeCommunicatorMonitor.Model;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace CalveNex.Tools.OfficeCommunicatorMonitor
{
    public partial class frmOfficeCommunicatorMonitor : Form
    {
        #region Win32 API for monitoring screen lock
        /// <summary>
        /// Registers the window so it receives session-change messages, which WndProc turns into
        /// OnSessionLock and OnSessionUnlock.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        private static extern bool WTSRegisterSessionNotification(IntPtr hWnd, Int32 dwFlags);
        [DllImport("wtsapi32.dll")]
        private static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        /// <summary>
        /// Passed as the flag to WTSRegisterSessionNotification, so that only this session's
        /// changes are reported.
        /// </summary>
        private const Int32 NotifyForThisSession = 0;
        public const int WM_DESTROY = 0x210;
        /// <summary>
        /// WndProc looks for this message id. Its WParam is then compared with the lock and unlock
        /// parameters below.
        /// </summary>
        public const int WM_SESSION_CHANGE_MESSAGE = 0x2B1;
        public const int WM_SESSION_LOCK_PARAM = 0x7;
        public const int WM_SESSION_UNLOCK_PARAM = 0x8;
        #endregion

        #region Private Constant
        /// <summary>
        /// The per-user Run key. The start-up methods read, write or delete a value under it named
        /// after Application.ProductName.
        /// </summary>
        private const string _RegKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        /// <summary>
        /// Status-line messages longer than this are cut to this many characters and get "..."
        /// added. The full text stays in the tooltip.
        /// </summary>
        private const int _MAX_MESSAGE_LENGTH = 110;
        /// <summary>
        /// Used both as the number of entries in the minutes combo (1 to 60) and as seconds per
        /// minute when building timer intervals.
        /// </summary>
        private const int _MINUTE = 60;
        /// <summary>
        /// Milliseconds per second, for the Timer.Interval values.
        /// </summary>
        private const int _SECOND = 1000;
        /// <summary>
        /// How long, in milliseconds, the tray balloon is shown.
        /// </summary>
        private const int _BALLOON_TIP = 3000;
        /// <summary>
        /// Button captions that SetAccess swaps according to _UpdateTimerRunning and _Recording.
        /// </summary>
        private const string _START = "&Start";
        private const string _STOP = "&Stop";
        private const string _START_RECORDING = "Start &Recording";
        private const string _STOP_RECORDING = "Stop &Recording";
        #endregion

        #region Designer
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container, which owns the timers, tooltip, context menus and tray
        /// icon created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        /// <summary>
        /// Builds the controls. The two timers start with 10000 ms intervals; StartTimer and
        /// StartRecording replace these before starting them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOfficeCommunicatorMonitor));
            this.tmrStatusUpdate = new System.Windows.Forms.Timer(this.components);
            this.cbxStatus = new System.Windows.Forms.ComboBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.cmspSystemTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nicnSystemTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.lblVersion = new System.Windows.Forms.Label();
            this.cbxWhenIdleOrAway = new System.Windows.Forms.CheckBox();
            this.gbxAutomaticUpdate = new System.Windows.Forms.GroupBox();
            this.rbtnNone = new System.Windows.Forms.RadioButton();
            this.rbtnTimer = new System.Windows.Forms.RadioButton();
            this.rbtnEvent = new System.Windows.Forms.RadioButton();
            this.lblMinutes = new System.Windows.Forms.Label();
            this.cbxMinutes = new System.Windows.Forms.ComboBox();
            this.lblUpdate = new System.Windows.Forms.Label();
            this.btnStartStopTimer = new System.Windows.Forms.Button();
            this.gbxStatus = new System.Windows.Forms.GroupBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btnDonation = new System.Windows.Forms.Button();
            this.btnPrerequisites = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnRecord = new System.Windows.Forms.Button();
            this.gbxMonitorUsers = new System.Windows.Forms.GroupBox();
            this.lvwMonitor = new System.Windows.Forms.ListView();
            this.chdrUser = new System.Windows.Forms.ColumnHeader();
            this.chdrCurrentStatus = new System.Windows.Forms.ColumnHeader();
            this.chdrOnline = new System.Windows.Forms.ColumnHeader();
            this.chrdOffline = new System.Windows.Forms.ColumnHeader();
            this.chrdIdle = new System.Windows.Forms.ColumnHeader();
            this.chdrAway = new System.Windows.Forms.ColumnHeader();
            this.chdrBusy = new System.Windows.Forms.ColumnHeader();
            this.chdrBeRightBack = new System.Windows.Forms.ColumnHeader();
            this.chdrDoNotDisturb = new System.Windows.Forms.ColumnHeader();
            this.cmspMonitor = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeUserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tmrMonitor = new System.Windows.Forms.Timer(this.components);
            this.gbxGeneral = new System.Windows.Forms.GroupBox();
            this.cbxRunUIAtStartUp = new System.Windows.Forms.CheckBox();
            this.cmspSystemTray.SuspendLayout();
            this.gbxAutomaticUpdate.SuspendLayout();
            this.gbxStatus.SuspendLayout();
            this.gbxMonitorUsers.SuspendLayout();
            this.cmspMonitor.SuspendLayout();
            this.gbxGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // tmrStatusUpdate
            // 
            this.tmrStatusUpdate.Interval = 10000;
            this.tmrStatusUpdate.Tick += new System.EventHandler(this.tmrStatusUpdate_Tick);
            // 
            // cbxStatus
            // 
            this.cbxStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxStatus.FormattingEnabled = true;
            this.cbxStatus.Location = new System.Drawing.Point(131, 14);
            this.cbxStatus.Name = "cbxStatus";
            this.cbxStatus.Size = new System.Drawing.Size(336, 21);
            this.cbxStatus.TabIndex = 1;
            this.toolTip.SetToolTip(this.cbxStatus, "You can change your profile to the following Status");
            this.cbxStatus.SelectedIndexChanged += new System.EventHandler(this.cbxStatus_SelectedIndexChanged);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 519);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(43, 13);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Status: ";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(119, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Always make my status:";
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(473, 12);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 2;
            this.btnUpdate.Text = "&Update";
            this.toolTip.SetToolTip(this.btnUpdate, "Apply Status Now");
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // cmspSystemTray
            // 
            this.cmspSystemTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.cmspSystemTray.Name = "cmspSystemTray";
            this.cmspSystemTray.Size = new System.Drawing.Size(269, 54);
            // 
            // showOfficeCommunicatorStatusUpdaterToolStripMenuItem
            // 
            this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("showOfficeCommunicatorStatusUpdaterToolStripMenuItem.Image")));
            this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem.Name = "showOfficeCommunicatorStatusUpdaterToolStripMenuItem";
            this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem.Text = "&Show Office Communicator Monitor";
            this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem.Click += new System.EventHandler(this.showOfficeCommunicatorStatusUpdaterToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(265, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // nicnSystemTray
            // 
            this.nicnSystemTray.ContextMenuStrip = this.cmspSystemTray;
            this.nicnSystemTray.Icon = ((System.Drawing.Icon)(resources.GetObject("nicnSystemTray.Icon")));
            this.nicnSystemTray.Text = "Office Communicator Monitor";
            this.nicnSystemTray.DoubleClick += new System.EventHandler(this.nicnSystemTray_DoubleClick);
            // 
            // lblVersion
            // 
            this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 539);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(48, 13);
            this.lblVersion.TabIndex = 3;
            this.lblVersion.Text = "Version: ";
            // 
            // cbxWhenIdleOrAway
            // 
            this.cbxWhenIdleOrAway.AutoSize = true;
            this.cbxWhenIdleOrAway.Checked = true;
            this.cbxWhenIdleOrAway.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbxWhenIdleOrAway.Location = new System.Drawing.Point(554, 16);
            this.cbxWhenIdleOrAway.Name = "cbxWhenIdleOrAway";
            this.cbxWhenIdleOrAway.Size = new System.Drawing.Size(197, 17);
            this.cbxWhenIdleOrAway.TabIndex = 3;
            this.cbxWhenIdleOrAway.Text = "Apply Status only when Idle or Away";
            this.toolTip.SetToolTip(this.cbxWhenIdleOrAway, "Status will only be updated if your profile befomes Idle or Away");
            this.cbxWhenIdleOrAway.UseVisualStyleBackColor = true;
            this.cbxWhenIdleOrAway.CheckedChanged += new System.EventHandler(this.cbxWhenIdleOrAway_CheckedChanged);
            // 
            // gbxAutomaticUpdate
            // 
            this.gbxAutomaticUpdate.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.gbxAutomaticUpdate.Controls.Add(this.rbtnNone);
            this.gbxAutomaticUpdate.Controls.Add(this.rbtnTimer);
            this.gbxAutomaticUpdate.Controls.Add(this.rbtnEvent);
            this.gbxAutomaticUpdate.Controls.Add(this.lblMinutes);
            this.gbxAutomaticUpdate.Controls.Add(this.cbxMinutes);
            this.gbxAutomaticUpdate.Controls.Add(this.lblUpdate);
            this.gbxAutomaticUpdate.Controls.Add(this.btnStartStopTimer);
            this.gbxAutomaticUpdate.Location = new System.Drawing.Point(9, 50);
            this.gbxAutomaticUpdate.Name = "gbxAutomaticUpdate";
            this.gbxAutomaticUpdate.Size = new System.Drawing.Size(742, 50);
            this.gbxAutomaticUpdate.TabIndex = 4;
            this.gbxAutomaticUpdate.TabStop = false;
            this.gbxAutomaticUpdate.Text = "Automatic Update";
            // 
            // rbtnNone
            // 
            this.rbtnNone.AutoSize = true;
            this.rbtnNone.Location = new System.Drawing.Point(6, 19);
            this.rbtnNone.Name = "rbtnNone";
            this.rbtnNone.Size = new System.Drawing.Size(51, 17);
            this.rbtnNone.TabIndex = 0;
            this.rbtnNone.Text = "&None";
            this.rbtnNone.UseVisualStyleBackColor = true;
            this.rbtnNone.CheckedChanged += new System.EventHandler(this.rbtnNone_CheckedChanged);
            // 
            // rbtnTimer
            // 
            this.rbtnTimer.AutoSize = true;
            this.rbtnTimer.Location = new System.Drawing.Point(122, 19);
            this.rbtnTimer.Name = "rbtnTimer";
            this.rbtnTimer.Size = new System.Drawing.Size(51, 17);
            this.rbtnTimer.TabIndex = 2;
            this.rbtnTimer.Text = "Timer";
            this.rbtnTimer.UseVisualStyleBackColor = true;
            this.rbtnTimer.CheckedChanged += new System.EventHandler(this.rbtnTimer_CheckedChanged);
            // 
            // rbtnEvent
            // 
            this.rbtnEvent.AutoSize = true;
            this.rbtnEvent.Checked = true;
            this.rbtnEvent.Location = new System.Drawing.Point(63, 19);
            this.rbtnEvent.Name = "rbtnEvent";
            this.rbtnEvent.Size = new System.Drawing.Size(53, 17);
            this.rbtnEvent.TabIndex = 1;
            this.rbtnEvent.TabStop = true;
            this.rbtnEvent.Text = "Event";
            this.rbtnEvent.UseVisualStyleBackColor = true;
            this.rbtnEvent.CheckedChanged += new System.EventHandler(this.rbtnEvent_CheckedChanged);
            // 
            // lblMinutes
            // 
            this.lblMinutes.AutoSize = true;
            this.lblMinutes.Location = new System.Drawing.Point(382, 21);
            this.lblMinutes.Name = "lblMinutes";
            this.lblMinutes.Size = new System.Drawing.Size(44, 13);
            this.lblMinutes.TabIndex = 5;
            this.lblMinutes.Text = "Minutes";
            // 
            // cbxMinutes
            // 
            this.cbxMinutes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMinutes.FormattingEnabled = true;
            this.cbxMinutes.Location = new System.Drawing.Point(302, 18);
            this.cbxMinutes.Name = "cbxMinutes";
            this.cbxMinutes.Size = new System.Drawing.Size(74, 21);
            this.cbxMinutes.TabIndex = 4;
            this.cbxMinutes.SelectedIndexChanged += new System.EventHandler(this.cbxMinutes_SelectedIndexChanged);
            // 
            // lblUpdate
            // 
            this.lblUpdate.AutoSize = true;
            this.lblUpdate.Location = new System.Drawing.Point(192, 21);
            this.lblUpdate.Name = "lblUpdate";
            this.lblUpdate.Size = new System.Drawing.Size(104, 13);
            this.lblUpdate.TabIndex = 3;
            this.lblUpdate.Text = "Update Status every";
            // 
            // btnStartStopTimer
            // 
            this.btnStartStopTimer.Location = new System.Drawing.Point(432, 16);
            this.btnStartStopTimer.Name = "btnStartStopTimer";
            this.btnStartStopTimer.Size = new System.Drawing.Size(74, 23);
            this.btnStartStopTimer.TabIndex = 6;
            this.btnStartStopTimer.Text = "&Start";
            this.toolTip.SetToolTip(this.btnStartStopTimer, "Start Stop Automatic Update Timer");
            this.btnStartStopTimer.UseVisualStyleBackColor = true;
            this.btnStartStopTimer.Click += new System.EventHandler(this.btnStartStopTimer_Click);
            // 
            // gbxStatus
            // 
            this.gbxStatus.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left 
            | System.Windows.Forms.AnchorStyles.Right));
            this.gbxStatus.Controls.Add(this.label1);
            this.gbxStatus.Controls.Add(this.cbxStatus);
            this.gbxStatus.Controls.Add(this.btnUpdate);
            this.gbxStatus.Controls.Add(this.gbxAutomaticUpdate);
            this.gbxStatus.Controls.Add(this.cbxWhenIdleOrAway);
            this.gbxStatus.Location = new System.Drawing.Point(15, 62);
            this.gbxStatus.Name = "gbxStatus";
            this.gbxStatus.Size = new System.Drawing.Size(757, 106);
            this.gbxStatus.TabIndex = 0;
            this.gbxStatus.TabStop = false;
            this.gbxStatus.Text = "My Status";
            // 
            // btnDonation
            // 
            this.btnDonation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDonation.Image = ((System.Drawing.Image)(resources.GetObject("btnDonation.Image")));
            this.btnDonation.Location = new System.Drawing.Point(653, 534);
            this.btnDonation.Name = "btnDonation";
            this.btnDonation.Size = new System.Drawing.Size(119, 23);
            this.btnDonation.TabIndex = 5;
            this.toolTip.SetToolTip(this.btnDonation, "Support CalveNex");
            this.btnDonation.UseVisualStyleBackColor = true;
            this.btnDonation.Click += new System.EventHandler(this.btnDonation_Click);
            // 
            // btnPrerequisites
            // 
            this.btnPrerequisites.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrerequisites.Location = new System.Drawing.Point(577, 534);
            this.btnPrerequisites.Name = "btnPrerequisites";
            this.btnPrerequisites.Size = new System.Drawing.Size(75, 23);
            this.btnPrerequisites.TabIndex = 4;
            this.btnPrerequisites.Text = "&Prerequisites";
            this.toolTip.SetToolTip(this.btnPrerequisites, "Microsoft Office Communicator 2007 SDK");
            this.btnPrerequisites.UseVisualStyleBackColor = true;
            this.btnPrerequisites.Click += new System.EventHandler(this.btnPrerequisites_Click);
            // 
            // btnReset
            // 
            this.btnReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReset.Location = new System.Drawing.Point(679, 313);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(75, 23);
            this.btnReset.TabIndex = 6;
            this.btnReset.Text = "&Reset";
            this.toolTip.SetToolTip(this.btnReset, "Microsoft Office Communicator 2007 SDK");
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExport.Location = new System.Drawing.Point(598, 313);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 7;
            this.btnExport.Text = "E&xport";
            this.toolTip.SetToolTip(this.btnExport, "Microsoft Office Communicator 2007 SDK");
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnRecord
            // 
            this.btnRecord.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRecord.Location = new System.Drawing.Point(493, 313);
            this.btnRecord.Name = "btnRecord";
            this.btnRecord.Size = new System.Drawing.Size(99, 23);
            this.btnRecord.TabIndex = 8;
            this.btnRecord.Text = "Start &Recording";
            this.toolTip.SetToolTip(this.btnRecord, "Microsoft Office Communicator 2007 SDK");
            this.btnRecord.UseVisualStyleBackColor = true;
            this.btnRecord.Click += new System.EventHandler(this.btnRecord_Click);
            // 
            // gbxMonitorUsers
            // 
            this.gbxMonitorUsers.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.gbxMonitorUsers.Controls.Add(this.btnRecord);
            this.gbxMonitorUsers.Controls.Add(this.btnExport);
            this.gbxMonitorUsers.Controls.Add(this.btnReset);
            this.gbxMonitorUsers.Controls.Add(this.lvwMonitor);
            this.gbxMonitorUsers.Location = new System.Drawing.Point(12, 174);
            this.gbxMonitorUsers.Name = "gbxMonitorUsers";
            this.gbxMonitorUsers.Size = new System.Drawing.Size(760, 342);
            this.gbxMonitorUsers.TabIndex = 1;
            this.gbxMonitorUsers.TabStop = false;
            this.gbxMonitorUsers.Text = "Monitor Users";
            // 
            // lvwMonitor
            // 
            this.lvwMonitor.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lvwMonitor.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chdrUser,
            this.chdrCurrentStatus,
            this.chdrOnline,
            this.chrdOffline,
            this.chrdIdle,
            this.chdrAway,
            this.chdrBusy,
            this.chdrBeRightBack,
            this.chdrDoNotDisturb});
            this.lvwMonitor.ContextMenuStrip = this.cmspMonitor;
            this.lvwMonitor.FullRowSelect = true;
            this.lvwMonitor.Location = new System.Drawing.Point(6, 19);
            this.lvwMonitor.MultiSelect = false;
            this.lvwMonitor.Name = "lvwMonitor";
            this.lvwMonitor.ShowItemToolTips = true;
            this.lvwMonitor.Size = new System.Drawing.Size(748, 288);
            this.lvwMonitor.TabIndex = 0;
            this.lvwMonitor.UseCompatibleStateImageBehavior = false;
            this.lvwMonitor.View = System.Windows.Forms.View.Details;
            this.lvwMonitor.SelectedIndexChanged += new System.EventHandler(this.lvwMonitor_SelectedIndexChanged);
            // 
            // chdrUser
            // 
            this.chdrUser.Text = "User";
            this.chdrUser.Width = 82;
            // 
            // chdrCurrentStatus
            // 
            this.chdrCurrentStatus.Text = "Current Status";
            this.chdrCurrentStatus.Width = 82;
            // 
            // chdrOnline
            // 
            this.chdrOnline.Text = "Online";
            this.chdrOnline.Width = 82;
            // 
            // chrdOffline
            // 
            this.chrdOffline.Text = "Offline";
            this.chrdOffline.Width = 82;
            // 
            // chrdIdle
            // 
            this.chrdIdle.Text = "Idle";
            this.chrdIdle.Width = 82;
            // 
            // chdrAway
            // 
            this.chdrAway.Text = "Away";
            this.chdrAway.Width = 82;
            // 
            // chdrBusy
            // 
            this.chdrBusy.Text = "Busy";
            this.chdrBusy.Width = 82;
            // 
            // chdrBeRightBack
            // 
            this.chdrBeRightBack.Text = "Be Right Back";
            this.chdrBeRightBack.Width = 82;
            // 
            // chdrDoNotDisturb
            // 
            this.chdrDoNotDisturb.Text = "Do Not Disturb";
            this.chdrDoNotDisturb.Width = 82;
            // 
            // cmspMonitor
            // 
            this.cmspMonitor.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addUserToolStripMenuItem,
            this.removeUserToolStripMenuItem});
            this.cmspMonitor.Name = "cmspSystemTray";
            this.cmspMonitor.Size = new System.Drawing.Size(144, 48);
            // 
            // addUserToolStripMenuItem
            // 
            this.addUserToolStripMenuItem.Name = "addUserToolStripMenuItem";
            this.addUserToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
            this.addUserToolStripMenuItem.Text = "&Add User";
            this.addUserToolStripMenuItem.Click += new System.EventHandler(this.addUserToolStripMenuItem_Click);
            // 
            // removeUserToolStripMenuItem
            // 
            this.removeUserToolStripMenuItem.Name = "removeUserToolStripMenuItem";
            this.removeUserToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
            this.removeUserToolStripMenuItem.Text = "&Remove User";
            this.removeUserToolStripMenuItem.Click += new System.EventHandler(this.removeUserToolStripMenuItem_Click);
            // 
            // tmrMonitor
            // 
            this.tmrMonitor.Interval = 10000;
            this.tmrMonitor.Tick += new System.EventHandler(this.tmrMonitor_Tick);
            // 
            // gbxGeneral
            // 
            this.gbxGeneral.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbxGeneral.Controls.Add(this.cbxRunUIAtStartUp);
            this.gbxGeneral.Location = new System.Drawing.Point(15, 12);
            this.gbxGeneral.Name = "gbxGeneral";
            this.gbxGeneral.Size = new System.Drawing.Size(757, 44);
            this.gbxGeneral.TabIndex = 8;
            this.gbxGeneral.TabStop = false;
            this.gbxGeneral.Text = "General";
            // 
            // cbxRunUIAtStartUp
            // 
            this.cbxRunUIAtStartUp.AutoSize = true;
            this.cbxRunUIAtStartUp.Location = new System.Drawing.Point(15, 19);
            this.cbxRunUIAtStartUp.Name = "cbxRunUIAtStartUp";
            this.cbxRunUIAtStartUp.Size = new System.Drawing.Size(147, 17);
            this.cbxRunUIAtStartUp.TabIndex = 0;
            this.cbxRunUIAtStartUp.Text = "Run at Windows Start-Up";
            this.cbxRunUIAtStartUp.UseVisualStyleBackColor = true;
            this.cbxRunUIAtStartUp.CheckedChanged += new System.EventHandler(this.cbxRunUIAtStartUp_CheckedChanged);
            // 
            // frmOfficeCommunicatorMonitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.gbxGeneral);
            this.Controls.Add(this.btnDonation);
            this.Controls.Add(this.gbxMonitorUsers);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.btnPrerequisites);
            this.Controls.Add(this.gbxStatus);
            this.Controls.Add(this.lblStatus);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "frmOfficeCommunicatorMonitor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Office Communicator Monitor";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmOfficeCommunicatorStatusUpdater_FormClosed);
            this.Load += new System.EventHandler(this.frmOfficeCommunicatorStatusUpdater_Load);
            this.VisibleChanged += new System.EventHandler(this.frmOfficeCommunicatorStatusUpdater_VisibleChanged);
            this.Resize += new System.EventHandler(this.frmOfficeCommunicatorStatusUpdater_Resize);
            this.cmspSystemTray.ResumeLayout(false);
            this.gbxAutomaticUpdate.ResumeLayout(false);
            this.gbxAutomaticUpdate.PerformLayout();
            this.gbxStatus.ResumeLayout(false);
            this.gbxStatus.PerformLayout();
            this.gbxMonitorUsers.ResumeLayout(false);
            this.cmspMonitor.ResumeLayout(false);
            this.gbxGeneral.ResumeLayout(false);
            this.gbxGeneral.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Drives timed status updates. It runs only between StartTimer and StopTimer, and its Tick
        /// acts only while the Timer option is selected.
        /// </summary>
        private System.Windows.Forms.Timer tmrStatusUpdate;
        private System.Windows.Forms.ComboBox cbxStatus;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.ContextMenuStrip cmspSystemTray;
        private System.Windows.Forms.ToolStripMenuItem showOfficeCommunicatorStatusUpdaterToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon nicnSystemTray;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.CheckBox cbxWhenIdleOrAway;
        private System.Windows.Forms.GroupBox gbxAutomaticUpdate;
        private System.Windows.Forms.Label lblMinutes;
        private System.Windows.Forms.ComboBox cbxMinutes;
        private System.Windows.Forms.Label lblUpdate;
        private System.Windows.Forms.Button btnStartStopTimer;
        private System.Windows.Forms.GroupBox gbxStatus;
        private System.Windows.Forms.RadioButton rbtnTimer;
        private System.Windows.Forms.RadioButton rbtnEvent;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.RadioButton rbtnNone;
        private System.Windows.Forms.GroupBox gbxMonitorUsers;
        /// <summary>
        /// Each row's Tag holds the ContactDetail it shows. Sub-item indexes 1 to 8 match the
        /// column order that UpdateUser writes.
        /// </summary>
        private System.Windows.Forms.ListView lvwMonitor;
        private System.Windows.Forms.ColumnHeader chdrUser;
        private System.Windows.Forms.ColumnHeader chdrOnline;
        private System.Windows.Forms.ColumnHeader chrdOffline;
        private System.Windows.Forms.ColumnHeader chrdIdle;
        private System.Windows.Forms.ColumnHeader chdrAway;
        private System.Windows.Forms.ColumnHeader chdrBusy;
        private System.Windows.Forms.ColumnHeader chdrBeRightBack;
        private System.Windows.Forms.ContextMenuStrip cmspMonitor;
        private System.Windows.Forms.ToolStripMenuItem addUserToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeUserToolStripMenuItem;
        private System.Windows.Forms.Button btnDonation;
        private System.Windows.Forms.Button btnPrerequisites;
        private System.Windows.Forms.ColumnHeader chdrCurrentStatus;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Button btnRecord;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.ColumnHeader chdrDoNotDisturb;
        /// <summary>
        /// Ticks once a minute while recording, so the shown times grow even when no contact event
        /// arrives.
        /// </summary>
        private System.Windows.Forms.Timer tmrMonitor;
        private System.Windows.Forms.GroupBox gbxGeneral;
        internal System.Windows.Forms.CheckBox cbxRunUIAtStartUp;
        #endregion

        #region Private Variables
        /// <summary>
        /// Created in Initialise. Methods that use it check for null, because Initialise can fail
        /// before or at its construction.
        /// </summary>
        private CommunicatorService _CommunicatorService;
        /// <summary>
        /// Mirrors whether tmrStatusUpdate is running. StartTimer and StopTimer test it, so
        /// repeated calls have no effect.
        /// </summary>
        private bool _UpdateTimerRunning = false;
        /// <summary>
        /// True between StartRecording and StopRecording. It gates time accrual and locks Reset,
        /// Add, Remove and Export.
        /// </summary>
        private bool _Recording = false;
        /// <summary>
        /// Record bounds written in the Export header. Both hold the form's creation time until a
        /// recording starts and stops.
        /// </summary>
        private DateTime _StartRecording = DateTime.Now;
        private DateTime _StopRecording = DateTime.Now;
        private ComponentResourceManager _Resource = new ComponentResourceManager(typeof(frmOfficeCommunicatorMonitor));
        private List<ContactDetail> _Contacts = new List<ContactDetail>();
        #endregion

        #region Constructor
        public frmOfficeCommunicatorMonitor()
        {
            InitializeComponent();
        }
        #endregion

        #region Form Event
        /// <summary>
        /// Any exception from Initialise is reported in the title, tray and status line, followed
        /// by a prerequisite message box. SetAccess runs in finally so the controls stay consistent
        /// either way.
        /// </summary>
        private void frmOfficeCommunicatorStatusUpdater_Load(object sender, EventArgs e)
        {
            try
            {
                Initialise();
            }
            catch (Exception ex)
            {
                UpdateDisplayText("Initialise Failed");
                UpdateSystemTrayText("Initialise Failed");
                DisplayMessage(ex.Message);
                MessageBox.Show("Please install prerequisites - Microsoft Office Communicator 2007 SDK",
                                string.Format("{0} - {1}", Application.ProductName, "Initialise Failed"),
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Error);
            }
            finally
            {
                SetAccess();
            }
        }

        /// <summary>
        /// Unregisters the session notification and detaches the service handlers when the window
        /// closes.
        /// </summary>
        private void frmOfficeCommunicatorStatusUpdater_FormClosed(object sender, FormClosedEventArgs e)
        {
            Uninitialise();
        }

        /// <summary>
        /// Hiding the window shows the tray icon, and showing the window removes it. The Resize
        /// handler and the tray menu items only toggle Visible, and this handler does the rest.
        /// </summary>
        private void frmOfficeCommunicatorStatusUpdater_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible == true)
            {
                HideSystemTray();
            }
            else
            {
                ShowSystemTray();
            }
        }

        /// <summary>
        /// Minimizing hides the window. That fires VisibleChanged, which puts the icon in the tray.
        /// </summary>
        private void frmOfficeCommunicatorStatusUpdater_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                this.Visible = false;
            }
        }

        /// <summary>
        /// Forced update: the chosen status is applied even when the Idle-or-Away option is
        /// checked.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            UpdateStatus(true);
            SetAccess();
        }

        private void btnPrerequisites_Click(object sender, EventArgs e)
        {
            // Opens the address stored in the "sdk" app setting.
            Navigate(new Uri(ConfigurationManager.AppSettings["sdk"]));
            SetAccess();
        }

        private void btnDonation_Click(object sender, EventArgs e)
        {
            ShowDonate();
            SetAccess();
        }
        #endregion

        #region System Tray Event
        private void nicnSystemTray_DoubleClick(object sender, EventArgs e)
        {
            // Setting Visible makes VisibleChanged hide the tray icon and restore the normal
            // window state.
            this.Visible = true;
        }

        private void showOfficeCommunicatorStatusUpdaterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Visible = true;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosed, which runs Uninitialise.
            this.Close();
        }
        #endregion

        #region My Status Event
        private void cbxStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetAccess();
        }

        private void cbxMinutes_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetAccess();
        }

        private void cbxWhenIdleOrAway_CheckedChanged(object sender, EventArgs e)
        {
            SetAccess();
        }

        /// <summary>
        /// Leaving Timer mode for None or Event stops the status timer.
        /// </summary>
        private void rbtnNone_CheckedChanged(object sender, EventArgs e)
        {
            StopTimer();
            SetAccess();
        }

        private void rbtnEvent_CheckedChanged(object sender, EventArgs e)
        {
            StopTimer();
            SetAccess();
        }

        /// <summary>
        /// Selecting Timer does not start the timer; the user must press Start, and SetAccess
        /// enables that button.
        /// </summary>
        private void rbtnTimer_CheckedChanged(object sender, EventArgs e)
        {
            SetAccess();
        }

        /// <summary>
        /// RunTimer toggles between StartTimer and StopTimer, and SetAccess then updates the
        /// Start/Stop caption.
        /// </summary>
        private void btnStartStopTimer_Click(object sender, EventArgs e)
        {
            RunTimer();
            SetAccess();
        }
        #endregion

        #region Monitor User Event
        private void addUserToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddUser();
            SetAccess();
        }

        private void removeUserToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RemoveUser();
            SetAccess();
        }

        private void lvwMonitor_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetAccess();
        }

        /// <summary>
        /// Rebuilds the list from the current user and contacts, which drops any manually added
        /// users and their recorded times.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            PopulateMonitor();
            SetAccess();
        }
        #endregion

        #region Timer Event
        /// <summary>
        /// The Timer option is checked again because the timer could still fire after the mode
        /// changed. The update is not forced, so the Idle-or-Away gate applies.
        /// </summary>
        private void tmrStatusUpdate_Tick(object sender, EventArgs e)
        {
            if ((rbtnTimer.Checked == true))
            {
                UpdateStatus(false);
            }
        }

        /// <summary>
        /// Adds the minute since the last update to each row's current status, but only while
        /// recording.
        /// </summary>
        private void tmrMonitor_Tick(object sender, EventArgs e)
        {
            UpdateUsers();
        }
        #endregion

        #region Buttons
        private void btnRecord_Click(object sender, EventArgs e)
        {
            Record();
            SetAccess();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            Export();
            SetAccess();
        }
        #endregion

        #region CheckBox Event
        /// <summary>
        /// Writes or deletes the Run value. SetStartUp also triggers this handler whenever it
        /// changes Checked.
        /// </summary>
        private void cbxRunUIAtStartUp_CheckedChanged(object sender, EventArgs e)
        {
            if (cbxRunUIAtStartUp.Checked == true)
            {
                AddUIAtStartUp();
            }
            else
            {
                RemoveUIAtStartUp();
            }
        }
        #endregion

        #region Windows Message For Session Monitoring
        /// <summary>
        /// Only lock and unlock session changes are acted on. Every message, including these, still
        /// goes to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SESSION_CHANGE_MESSAGE)
            {
                if (m.WParam.ToInt32() == WM_SESSION_LOCK_PARAM)
                    this.OnSessionLock();
                else if (m.WParam.ToInt32() == WM_SESSION_UNLOCK_PARAM)
                    this.OnSessionUnlock();
            }

            base.WndProc(ref m);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The order matters. The combo lists are filled before SetSelection picks an entry, and
        /// the service exists before PopulateMonitor, whose helpers skip their work while it is
        /// null. Reading this.Handle here creates the window handle if it does not yet exist.
        /// </summary>
        private void Initialise()
        {
            // Obtain for lock event
            WTSRegisterSessionNotification(this.Handle, NotifyForThisSession);
            // Checks the box if a Run value exists. Its CheckedChanged handler then rewrites the
            // value with the current executable path.
            SetStartUp();
            SetVersion();
            PopulateState();
            PopulateTime();
            _CommunicatorService = new CommunicatorService();
            // Both service events are wired before the monitor list is filled, so changes arriving
            // during population still reach the handlers.
            _CommunicatorService.StatusChanged += new EventHandler(MyStatusChanged);
            _CommunicatorService.ContactStatusChanged += new CommunicatorService.ContactStatusChangedEventHandler(ContactChanged);
            nicnSystemTray.Text = Application.ProductName;
            showOfficeCommunicatorStatusUpdaterToolStripMenuItem.Text = string.Format("&Show {0}", Application.ProductName);
            PopulateMonitor();
            SetSelection();
            UpdateDisplay();
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method.
        /// </summary>
        private void Uninitialise()
        {
            // Release for release event
            WTSUnRegisterSessionNotification(this.Handle);

            if (_CommunicatorService != null)
            {
                _CommunicatorService.StatusChanged -= new EventHandler(MyStatusChanged);
                _CommunicatorService.ContactStatusChanged -= new CommunicatorService.ContactStatusChangedEventHandler(ContactChanged);
            }
        }

        /// <summary>
        /// Called after almost every user action, so it recomputes all enabled states and captions
        /// from the radio buttons, _Recording, _UpdateTimerRunning and the list contents.
        /// </summary>
        private void SetAccess()
        {
            // None disables the timer and Idle-or-Away controls. Event enables only Idle-or-Away.
            // Timer enables all of them.
            if (rbtnNone.Checked == true)
            {
                lblUpdate.Enabled = false;
                cbxMinutes.Enabled = false;
                lblMinutes.Enabled = false;
                btnStartStopTimer.Enabled = false;
                cbxWhenIdleOrAway.Enabled = false;
            }

            if (rbtnEvent.Checked == true)
            {
                lblUpdate.Enabled = false;
                cbxMinutes.Enabled = false;
                lblMinutes.Enabled = false;
                btnStartStopTimer.Enabled = false;
                cbxWhenIdleOrAway.Enabled = true;
            }

            if (rbtnTimer.Checked == true)
            {
                lblUpdate.Enabled = true;
                cbxMinutes.Enabled = true;
                lblMinutes.Enabled = true;
                btnStartStopTimer.Enabled = true;
                cbxWhenIdleOrAway.Enabled = true;
            }

            // Reset, Add and Remove change the row set, so they are locked while recording. Record
            // stays enabled with any rows present so a running recording can be stopped.
            btnReset.Enabled = !_Recording;
            addUserToolStripMenuItem.Enabled = !_Recording;
            removeUserToolStripMenuItem.Enabled = ((lvwMonitor.SelectedItems != null) && (lvwMonitor.SelectedItems.Count > 0) && !_Recording);
            btnRecord.Enabled = (lvwMonitor.Items.Count > 0);
            // Export is blocked during recording, when the times are still changing.
            btnExport.Enabled = ((lvwMonitor.Items.Count > 0) && !_Recording);

            if (_UpdateTimerRunning == false)
            {
                btnStartStopTimer.Text = _START;
            }
            else
            {
                btnStartStopTimer.Text = _STOP;
            }

            if (_Recording == false)
            {
                btnRecord.Text = _START_RECORDING;
            }
            else
            {
                btnRecord.Text = _STOP_RECORDING;
            }
        }

        /// <summary>
        /// Locking forces the chosen status unless the mode is None. The Idle-or-Away option is
        /// ignored here.
        /// </summary>
        protected virtual void OnSessionLock()
        {
            if (rbtnNone.Checked == false)
            {
                UpdateStatus(true);
            }

            SetAccess();
        }

        /// <summary>
        /// Unlocking forces the chosen status the same way as locking, unless the mode is None.
        /// </summary>
        protected virtual void OnSessionUnlock()
        {
            if (rbtnNone.Checked == false)
            {
                UpdateStatus(true);
            }

            SetAccess();
        }

        /// <summary>
        /// The service calls this when the user's own status changes. Only in Event mode is the
        /// choice reapplied, without forcing, so with Idle-or-Away checked it takes effect only
        /// once the status is IDLE or AWAY.
        /// </summary>
        public void MyStatusChanged(object sender, EventArgs e)
        {
            if (rbtnEvent.Checked == true)
            {
                UpdateStatus(false);
            }
        }

        /// <summary>
        /// Must run on the UI thread, because it changes ListView items; the overload taking a
        /// sender marshals the call here. Every monitored row first has the time since its
        /// LastUpdated credited to the status it held, if recording. Only then does the changed contact
        /// take its new status. If Status were set first, the elapsed interval would be charged to
        /// the new status instead of the old one.
        /// </summary>
        public void ContactChanged(ContactDetail contact)
        {
            // For example, a row Online since 10:00 receives an event at 10:05 while recording: 5
            // minutes go to Online, then LastUpdated becomes 10:05.
            foreach (ListViewItem item in lvwMonitor.Items)
            {
                ContactDetail currentcontact = item.Tag as ContactDetail;

                if (currentcontact != null)
                {
                    var tpCurrentTime = DateTime.Now;
                    var tpDiff = tpCurrentTime - currentcontact.LastUpdated;
                    if (_Recording == true)
                        UpdateRecordedTime(currentcontact, tpDiff);

                    // Contacts are matched by SigninName. Only the matching row's status changes,
                    // while all rows are re-timed and redrawn.
                    if (currentcontact.SigninName.Equals(contact.SigninName))
                    {
                        currentcontact.Status = contact.Status;
                    }

                    // Every row's LastUpdated moves to now, so the interval just charged is never
                    // counted again by the next event or tick.
                    currentcontact.LastUpdated = tpCurrentTime;

                    UpdateUser(item, currentcontact);
                }
            }
        }

        /// <summary>
        /// The combo holds the CommunicatorStatus names in declaration order, and GetSelection
        /// parses them back with Enum.TryParse.
        /// </summary>
        private void PopulateState()
        {
            cbxStatus.Items.Clear();

            foreach (var item in Enum.GetNames(typeof(CommunicatorStatus)))
            {
                cbxStatus.Items.Add(item);
            }

            cbxStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills 1 to 60 so cbxMinutes.Text always parses as a whole number of minutes in
        /// StartTimer.
        /// </summary>
        private void PopulateTime()
        {
            cbxMinutes.Items.Clear();

            for (int i = 1; i <= _MINUTE; i++)
            {
                cbxMinutes.Items.Add(i);
            }

            cbxMinutes.SelectedIndex = 0;
        }

        /// <summary>
        /// Reset stays disabled while the list is rebuilt. Each control access checks
        /// InvokeRequired, so this can run from a non-UI thread.
        /// </summary>
        private void PopulateMonitor()
        {
            if (btnReset.InvokeRequired)
            {
                btnReset.Invoke(new MethodInvoker
                                    ( () => 
                                        {
                                            btnReset.Enabled = false;
                                        }
                                    )
                               );
            }
            else
            {
                btnReset.Enabled = false;
            }

            if (lvwMonitor.InvokeRequired)
            {
                lvwMonitor.Invoke(new MethodInvoker
                                            (
                                                () =>
                                                {
                                                    lvwMonitor.Items.Clear();
                                                }
                                            )
                                      );
            }
            else
            {
                lvwMonitor.Items.Clear();
            }

            // The current user is added first, so it is the top row after a rebuild.
            AddCurrentUser();
            // AddContacts skips contacts whose status is UNKNOWN.
            AddContacts();

            if (btnReset.InvokeRequired)
            {
                btnReset.Invoke(new MethodInvoker
                                    (
                                        () =>
                                        {
                                            btnReset.Enabled = true;
                                        }
                                    )
                               );
            }
            else
            {
                btnReset.Enabled = true;
            }
        }

        /// <summary>
        /// Method to calculate time spent by the given contact depending on
        /// it's status
        /// </summary>
        /// <param name="currentcontact">Contact whose recorded time has to be 
        /// updated</param>
        /// <param name="tpDiff">Timespan</param>
        private void UpdateRecordedTime(ContactDetail currentcontact,
                                        TimeSpan tpDiff)
        {
            // Statuses not listed, such as UNKNOWN, gain no time.
            switch (currentcontact.Status)
            {
                case CommunicatorStatus.ONLINE:
                    currentcontact.Online += tpDiff;
                    break;
                case CommunicatorStatus.OFFLINE:
                    currentcontact.Offline += tpDiff;
                    break;
                case CommunicatorStatus.IDLE:
                    currentcontact.Idle += tpDiff;
                    break;
                case CommunicatorStatus.AWAY:
                    currentcontact.Away += tpDiff;
                    break;
                case CommunicatorStatus.BUSY:
                    currentcontact.Busy += tpDiff;
                    break;
                case CommunicatorStatus.BE_RIGHT_BACK:
                    currentcontact.BeRightBack += tpDiff;
                    break;
                case CommunicatorStatus.DO_NOT_DISTURB:
                    currentcontact.DoNotDisturb += tpDiff;
                    break;
            }
        }

        /// <summary>
        /// Handler for the service's contact event. It can arrive off the UI thread, so the call is
        /// marshalled through lvwMonitor. Events are dropped when the contact is null. Rows always
        /// take the new status, but times only grow between Start and Stop Recording.
        /// </summary>
        public void ContactChanged(object sender, ContactDetail contact)
        {
            if (contact != null)
            {
                if (lvwMonitor.InvokeRequired)
                {
                    lvwMonitor.Invoke(new MethodInvoker(() => ContactChanged(contact)));
                }
                else
                {
                    ContactChanged(contact);
                }
            }
        }

        /// <summary>
        /// Called when the window becomes hidden. The window is set minimized and the icon appears
        /// for restoring it.
        /// </summary>
        private void ShowSystemTray()
        {
            this.WindowState = FormWindowState.Minimized;
            nicnSystemTray.Visible = true;
        }

        /// <summary>
        /// Shows the window again in the normal state and removes the tray icon.
        /// </summary>
        private void HideSystemTray()
        {
            nicnSystemTray.Visible = false;
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Reads the combo text, which holds a CommunicatorStatus name, on the UI thread through
        /// Invoke when needed.
        /// </summary>
        private CommunicatorStatus GetSelection()
        {
            CommunicatorStatus newStatus = _CommunicatorService.Status;

            if (cbxStatus.InvokeRequired == true)
            {
                cbxStatus.Invoke(new MethodInvoker(delegate { Enum.TryParse(cbxStatus.Text, out newStatus); }));
            }
            else
            {
                Enum.TryParse(cbxStatus.Text, out newStatus);
            }

            return newStatus;

        }

        /// <summary>
        /// Sets the combo to the service's current status name. It does nothing while the service
        /// is null.
        /// </summary>
        private void SetSelection()
        {
            if (_CommunicatorService != null)
            {
                if (cbxStatus.InvokeRequired == true)
                {
                    cbxStatus.Invoke(new MethodInvoker(delegate { cbxStatus.Text = Enum.GetName(typeof(CommunicatorStatus), _CommunicatorService.Status); }));
                }
                else
                {
                    cbxStatus.Text = Enum.GetName(typeof(CommunicatorStatus), _CommunicatorService.Status);
                }
            }
        }

        /// <summary>
        /// The version label shows Application.ProductVersion.
        /// </summary>
        private void SetVersion()
        {
            if (lblVersion.InvokeRequired == true)
            {
                lblVersion.Invoke(new MethodInvoker(delegate { lblVersion.Text = string.Format("Version: {0}", System.Windows.Forms.Application.ProductVersion); }));
            }
            else
            {
                lblVersion.Text = string.Format("Version: {0}", System.Windows.Forms.Application.ProductVersion);
            }

        }

        /// <summary>
        /// The title reads "&lt;product&gt; - &lt;message&gt;". Invoke is used when called off the
        /// UI thread.
        /// </summary>
        private void UpdateDisplayText(String message)
        {
            if (this.InvokeRequired == true)
            {
                this.Invoke(new MethodInvoker(delegate { this.Text = string.Format("{0} - {1}", System.Windows.Forms.Application.ProductName, message); }));
            }
            else
            {
                this.Text = string.Format("{0} - {1}", System.Windows.Forms.Application.ProductName, message);
            }
        }

        /// <summary>
        /// The balloon appears only while the tray icon is visible, that is, while the window is
        /// hidden.
        /// </summary>
        private void UpdateSystemTrayText(String message)
        {
            nicnSystemTray.Text = string.Format("{0} - {1}", System.Windows.Forms.Application.ProductName, message);

            if (nicnSystemTray.Visible == true)
            {
                nicnSystemTray.ShowBalloonTip(_BALLOON_TIP, System.Windows.Forms.Application.ProductName, message, ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// For example, a 150-character message shows its first 110 characters plus "..." after a
        /// timestamp, while the tooltip keeps all 150.
        /// </summary>
        private void DisplayMessage(String message)
        {
            if (lblStatus.InvokeRequired == true)
            {
                lblStatus.Invoke(new MethodInvoker(() =>
                                                        {
                                                            toolTip.SetToolTip(lblStatus, message);

                                                            if (message.Length > _MAX_MESSAGE_LENGTH)
                                                            {
                                                                message = string.Format("{0}...", message.Substring(0, _MAX_MESSAGE_LENGTH));
                                                            }

                                                            lblStatus.Text = string.Format("Status: [{0}] - {1}", DateTime.Now.ToString(), message);
                                                        }
                                                    )
                                 );
            }
            else
            {
                toolTip.SetToolTip(lblStatus, message);

                if (message.Length > _MAX_MESSAGE_LENGTH)
                {
                    message = string.Format("{0}...", message.Substring(0, _MAX_MESSAGE_LENGTH));
                }

                lblStatus.Text = string.Format("Status: [{0}] - {1}", DateTime.Now.ToString(), message);
            }
        }

        private void AddCurrentUser()
        {
            if (_CommunicatorService != null)
            {
                // Adds a row for the signed-in user's ContactDetail. AddUser skips a null contact.
                AddUser(_CommunicatorService.CurrentUser);
            }
        }

        private void AddContacts()
        {
            if (_CommunicatorService != null)
            {
                // Only contacts with a known status get a row.
                foreach (var contact in _CommunicatorService.GetMyContacts())
                {
                    if (contact.Status != CommunicatorStatus.UNKNOWN)
                    {
                        AddUser(contact);
                    }
                }
            }
        }

        private void AddUser()
        {
            // Opens the find dialog with the shared service and adds the returned contact only
            // when the dialog ends with OK.
            using (frmFindContact frmFindContact = new frmFindContact(_CommunicatorService))
            {
                if (frmFindContact.ShowDialog() == DialogResult.OK)
                {
                    AddUser(frmFindContact.Contact);
                }
            }
        }

        /// <summary>
        /// Builds the item fully before adding it, then adds it through Invoke when needed. Times
        /// use days:hours:minutes:seconds, so 1 day 2 h 3 m 4 s shows as 01:02:03:04.
        /// </summary>
        private void AddUser(ContactDetail contact)
        {
            if (contact != null)
            {
                ListViewItem item = new ListViewItem();

                item.Text = contact.FriendlyName;
                item.Tag = contact;
                item.ToolTipText = contact.SigninName;

                // The sub-items are added in column order, so UpdateUser can later address them by
                // index 1 to 8.
                item.SubItems.Add(contact.Status.ToString());
                item.SubItems.Add(string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Online));
                item.SubItems.Add(string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Offline));
                item.SubItems.Add(string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Idle));
                item.SubItems.Add(string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Away));
                item.SubItems.Add(string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Busy));
                item.SubItems.Add(string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.BeRightBack));
                item.SubItems.Add(string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.DoNotDisturb));

                // The row colour follows the status. BE_RIGHT_BACK and any other unlisted status
                // fall to Linen.
                switch (contact.Status)
                {
                    case CommunicatorStatus.ONLINE:
                        item.BackColor = Color.LightGreen;
                        break;
                    case CommunicatorStatus.OFFLINE:
                        item.BackColor = Color.LightGoldenrodYellow;
                        break;
                    case CommunicatorStatus.BUSY:
                        item.BackColor = Color.LightPink;
                        break;
                    case CommunicatorStatus.AWAY:
                        item.BackColor = Color.LightSalmon;
                        break;
                    case CommunicatorStatus.IDLE:
                        item.BackColor = Color.LightBlue;
                        break;
                    case CommunicatorStatus.DO_NOT_DISTURB:
                        item.BackColor = Color.LemonChiffon;
                        break;
                    default:
                        item.BackColor = Color.Linen;
                        break;
                }

                if (lvwMonitor.InvokeRequired)
                {
                    lvwMonitor.Invoke(new MethodInvoker(() =>
                                                            {
                                                                lvwMonitor.Items.Add(item);
                                                            }
                                                        )
                                      );
                }
                else
                {
                    lvwMonitor.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Rewrites an existing row in place, with the same text, formats and colours as AddUser.
        /// It expects the eight sub-items that AddUser created.
        /// </summary>
        private void UpdateUser(ListViewItem item, ContactDetail contact)
        {
            if (item != null && contact != null)
            {
                item.Text = contact.FriendlyName;
                item.Tag = contact;
                item.ToolTipText = contact.SigninName;

                item.SubItems[1].Text = contact.Status.ToString();
                item.SubItems[2].Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Online);
                item.SubItems[3].Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Offline);
                item.SubItems[4].Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Idle);
                item.SubItems[5].Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Away);
                item.SubItems[6].Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Busy);
                item.SubItems[7].Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.BeRightBack);
                item.SubItems[8].Text = string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.DoNotDisturb);

                switch (contact.Status)
                {
                    case CommunicatorStatus.ONLINE:
                        item.BackColor = Color.LightGreen;
                        break;
                    case CommunicatorStatus.OFFLINE:
                        item.BackColor = Color.LightGoldenrodYellow;
                        break;
                    case CommunicatorStatus.BUSY:
                        item.BackColor = Color.LightPink;
                        break;
                    case CommunicatorStatus.AWAY:
                        item.BackColor = Color.LightSalmon;
                        break;
                    case CommunicatorStatus.IDLE:
                        item.BackColor = Color.LightBlue;
                        break;
                    case CommunicatorStatus.DO_NOT_DISTURB:
                        item.BackColor = Color.LemonChiffon;
                        break;
                    default:
                        item.BackColor = Color.Linen;
                        break;
                }
            }
        }
        
        /// <summary>
        /// With forceUpdate false, the chosen status is applied only if Idle-or-Away is unchecked,
        /// or if the service currently reports IDLE or AWAY. For example, a BUSY user with the box
        /// checked is left alone. Update is disabled while this runs and re-enabled in finally,
        /// even after a failure.
        /// </summary>
        private void UpdateStatus(bool forceUpdate)
        {
            try
            {
                if (btnUpdate.InvokeRequired == true)
                {
                    btnUpdate.Invoke(new MethodInvoker(delegate { btnUpdate.Enabled = false; }));
                }
                else
                {
                    btnUpdate.Enabled = false;
                }

                if (_CommunicatorService != null)
                {
                    CommunicatorStatus newStatus = _CommunicatorService.Status;

                    if ((forceUpdate == true) ||
                        (cbxWhenIdleOrAway.Checked == false) || ((cbxWhenIdleOrAway.Checked == true) && ((newStatus == CommunicatorStatus.IDLE) || (newStatus == CommunicatorStatus.AWAY))))
                    {
                        newStatus = GetSelection();
                        // Writes the chosen status to the service, then UpdateDisplay reflects it
                        // in the title, status line and tray.
                        _CommunicatorService.Status = newStatus;
                        UpdateDisplay();
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateDisplayText("Update Failed");
                DisplayMessage(ex.Message);
            }
            finally
            {
                if (btnUpdate.InvokeRequired == true)
                {
                    btnUpdate.Invoke(new MethodInvoker(delegate { btnUpdate.Enabled = true; }));
                }
                else
                {
                    btnUpdate.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The title and tray show the service's status name, and the status line shows the combo's
        /// chosen text. Exceptions are shown instead of thrown.
        /// </summary>
        private void UpdateDisplay()
        {
            try
            {
                if (_CommunicatorService != null)
                {
                    UpdateDisplayText(Enum.GetName(typeof(CommunicatorStatus), _CommunicatorService.Status));

                    string displayText = string.Empty;

                    if (cbxStatus.InvokeRequired == true)
                    {
                        cbxStatus.Invoke(new MethodInvoker(delegate { displayText = cbxStatus.Text; }));
                    }
                    else
                    {
                        displayText = cbxStatus.Text;
                    }

                    DisplayMessage(displayText);
                    UpdateSystemTrayText(Enum.GetName(typeof(CommunicatorStatus), _CommunicatorService.Status));
                }
            }
            catch (Exception ex)
            {
                UpdateDisplayText("Update Failed");
                DisplayMessage(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing unless the Start/Stop button is enabled, that is, unless the Timer option
        /// is selected.
        /// </summary>
        private void RunTimer()
        {
            if (btnStartStopTimer.Enabled == true)
            {
                if (_UpdateTimerRunning == false)
                {
                    StartTimer();
                }
                else
                {
                    StopTimer();
                }
            }
        }

        /// <summary>
        /// The interval is minutes × 60 × 1000, so choosing 5 gives 300000 ms. The first update
        /// comes one interval after Start.
        /// </summary>
        private void StartTimer()
        {
            if (_UpdateTimerRunning == false)
            {
                int interval = 10;
                int.TryParse(cbxMinutes.Text, out interval);
                tmrStatusUpdate.Interval = (interval * _MINUTE * _SECOND);
                tmrStatusUpdate.Start();
                _UpdateTimerRunning = true;
                DisplayMessage("Timer Started");
            }
        }

        /// <summary>
        /// Stops the timer and clears the flag. The radio handlers call this even when the timer is
        /// not running, and then nothing happens.
        /// </summary>
        private void StopTimer()
        {
            if (_UpdateTimerRunning == true)
            {
                tmrStatusUpdate.Stop();
                _UpdateTimerRunning = false;
                DisplayMessage("Timer Stopped");
            }
        }

        /// <summary>
        /// The list allows a single selection, so at most one row is removed.
        /// </summary>
        private void RemoveUser()
        {
            if (lvwMonitor.SelectedItems != null && lvwMonitor.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in lvwMonitor.SelectedItems)
                {
                    item.Remove();
                }
            }
        }

        /// <summary>
        /// Toggles recording, but only while the Record button is enabled, that is, while the list
        /// has rows.
        /// </summary>
        private void Record()
        {
            if (btnRecord.Enabled == true)
            {
                if (_Recording == false)
                {
                    StartRecording();
                }
                else
                {
                    StopRecording();
                }
            }
        }

        /// <summary>
        /// All rows are reset against one captured timestamp, so they share a common start. The
        /// monitor timer then ticks every 60000 ms.
        /// </summary>
        private void StartRecording()
        {
            if (_Recording == false)
            {
                _Recording = true;
                _StartRecording = DateTime.Now;

                DateTime current = DateTime.Now;

                foreach (ListViewItem item in lvwMonitor.Items)
                {
                    ContactDetail contact = item.Tag as ContactDetail;

                    if (contact != null)
                    {
                        contact.Reset(current);
                        UpdateUser(item, contact);
                    }
                }

                tmrMonitor.Interval = (1 * _MINUTE * _SECOND);
                tmrMonitor.Start();
                DisplayMessage("Recording Started");
            }
        }

        /// <summary>
        /// UpdateUsers runs before _Recording is cleared. Reversed, the time since the last tick or
        /// event would be lost, because UpdateUsers accrues nothing when not recording.
        /// </summary>
        private void StopRecording()
        {
            if (_Recording == true)
            {
                UpdateUsers();
                tmrMonitor.Stop();
                _Recording = false;
                _StopRecording = DateTime.Now;
                DisplayMessage("Recording Stopped");
            }
        }

        /// <summary>
        /// Same accrual as ContactChanged but without a status change. Each row's time since
        /// LastUpdated goes to its current status, then LastUpdated becomes now.
        /// </summary>
        private void UpdateUsers()
        {
            if (_Recording == true)
            {
                foreach (ListViewItem item in lvwMonitor.Items)
                {
                    ContactDetail currentcontact = item.Tag as ContactDetail;

                    if (currentcontact != null)
                    {
                        var tpCurrentTime = DateTime.Now;
                        var tpDiff = tpCurrentTime - currentcontact.LastUpdated;
                        UpdateRecordedTime(currentcontact, tpDiff);
                        currentcontact.LastUpdated = tpCurrentTime;
                        UpdateUser(item, currentcontact);
                    }
                }
            }
        }

        /// <summary>
        /// Any existing file is deleted first, so the export holds only this run. Rows are appended
        /// one at a time with "\n" line endings.
        /// </summary>
        private void Export()
        {
            using (SaveFileDialog fileDialog = new SaveFileDialog())
            {
                fileDialog.Title = "Export Recording";
                fileDialog.Filter = "CSV (Comma delimited) (*.csv)|*.csv";

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        if (File.Exists(fileDialog.FileName))
                        {
                            File.Delete(fileDialog.FileName);
                        }

                        // The header records the last start and stop times of recording.
                        File.AppendAllText(fileDialog.FileName, string.Format("{0} - Recording Started {1} Finished {2}\n", Application.ProductName, _StartRecording, _StopRecording));
                        File.AppendAllText(fileDialog.FileName, "Signin Name,Friendly Name,Online,Offline,Idle,Away,Busy,Be Right Back,Do Not Disturb\n");

                        foreach (ListViewItem item in lvwMonitor.Items)
                        {
                            ContactDetail contact = item.Tag as ContactDetail;

                            if (contact != null)
                            {
                                // Commas in friendly names become spaces so the columns stay
                                // aligned. Sign-in names are written unchanged.
                                File.AppendAllText(fileDialog.FileName, string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}\n",
                                                                                    contact.SigninName,
                                                                                    contact.FriendlyName.Replace(",", " "),
                                                                                    string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Online),
                                                                                    string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Offline),
                                                                                    string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Idle),
                                                                                    string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Away),
                                                                                    string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.Busy),
                                                                                    string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.BeRightBack),
                                                                                    string.Format("{0:dd\\:hh\\:mm\\:ss}", contact.DoNotDisturb)
                                                                                    )
                                                                                    );
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        UpdateDisplayText("Export Recording Failed");
                        UpdateSystemTrayText("Export Recording Failed");
                        DisplayMessage(ex.Message);
                        MessageBox.Show(ex.Message,
                                        string.Format("{0} - {1}", System.Windows.Forms.Application.ProductName, "Export Recording Failed"),
                                                           MessageBoxButtons.OK,
                                                           MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the address through the shell with "-new" as the argument. A null address does
        /// nothing.
        /// </summary>
        private void Navigate(Uri address)
        {
            if (address != null)
            {
                Process.Start(new ProcessStartInfo { FileName = address.AbsoluteUri, Arguments = "-new", UseShellExecute = true });
            }
        }

        private void SetStartUp()
        {
            cbxRunUIAtStartUp.Checked = IsRunUIAtStartUp();
        }

        /// <summary>
        /// Opens the ProductURL app setting through the shell, and does nothing when the setting is
        /// missing or empty.
        /// </summary>
        private void ShowDonate()
        {
            string productUrl = ConfigurationManager.AppSettings["ProductURL"];

            if (!string.IsNullOrEmpty(productUrl))
            {
                Process.Start(new ProcessStartInfo { FileName = productUrl, UseShellExecute = true });
            }
        }
        
        /// <summary>
        /// Returns true only if a non-empty value named after the product exists in the Run key.
        /// Errors are shown as a warning and false is returned.
        /// </summary>
        private bool IsRunUIAtStartUp()
        {
            bool result = false;

            try
            {
                using (RegistryKey hkcu = Registry.CurrentUser)
                {
                    RegistryKey reg = hkcu.OpenSubKey(_RegKey, true);
                    var value = reg.GetValue(Application.ProductName);

                    if (value != null)
	                {
		                result = !string.IsNullOrEmpty(value.ToString());
	                }

                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return result;
        }

        private void AddUIAtStartUp()
        {
            try
            {
                using (RegistryKey hkcu = Registry.CurrentUser)
                {
                    RegistryKey reg = hkcu.OpenSubKey(_RegKey, true);
                    // Stores the quoted executable path, so paths with spaces survive. A ".EXE"
                    // ending in uppercase is written as ".exe".
                    reg.SetValue(Application.ProductName, string.Format("\"{0}\"", Application.ExecutablePath.Replace(".EXE", ".exe")));
                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void RemoveUIAtStartUp()
        {
            try
            {
                using (RegistryKey hkcu = Registry.CurrentUser)
                {
                    RegistryKey reg = hkcu.OpenSubKey(_RegKey, true);
                    // The false argument means a missing value raises no exception.
                    reg.DeleteValue(Application.ProductName, false);
                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion
    }
}
