/*
 * Runs a tray-resident form that decides when to put the PC to sleep and manages applications
 * around standby, display power and resolution changes. Keyboard and mouse hooks stamp
 * _lastActive, and a 10-second timer checks it against IdleMin. The timer then requires the CPU,
 * disk, network, Sage server, audio, backup and safe-application checks to pass for more than
 * IdleCount qualifying ticks before it calls Application.SetSuspendState. Notifications from the
 * Standby object, display power changes and resolution changes all go through StandbyEvent. On
 * EnterStandby it closes configured applications and queues their resume commands in _launchApps,
 * and on Resume it launches those commands. Settings are loaded into the dialog in Form1_Load and
 * written back in btnSave_Click, after which ForcedStandby and RegisterHotKeys reapply the hooks,
 * timer, backup notifications and hotkeys.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using Microsoft.Win32;
using System.Xml;
using zaltania.StandbyHelper.App.Properties;
using zaltania.SageTVLauncher;
using CoreAudioApi;

namespace zaltania.StandbyHelper.App
{
    /// <summary>
    /// Serves both as the hidden settings window and as the owner of all monitoring state. It
    /// starts minimized, out of the taskbar and without a control box, so the tray menu's Settings
    /// item is the way to show it.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// DateTime tick count of the Unix epoch. Adding a millisecond timestamp multiplied by
        /// 10000 (milliseconds to 100-nanosecond ticks) gives a DateTime, which is how IsSageIdle
        /// reads AiringStartTime.
        /// </summary>
        const long ticks1970 = 621355968000000000;
        /// <summary>
        /// BackupState value that makes timerStandby_Tick return without sleeping when WHSAware is
        /// on and a notification sink exists.
        /// </summary>
        const int WHSBackupInProgress = 1;

        private ContextMenuStrip contextMenuStrip1;
        private NotifyIcon notifyIcon1;
        private IContainer components = null;
        /// <summary>
        /// Ids registered by RegisterHotKeys, kept so that UnregisterHotKeys releases exactly those
        /// ids and nothing else.
        /// </summary>
        private List<HotKeyType> keyIds = new List<HotKeyType>();
        /// <summary>
        /// Read each time a setting is needed, so values saved in btnSave_Click apply to the next
        /// tick or event without a restart.
        /// </summary>
        private Settings _mySett = new Settings();
        /// <summary>
        /// Created in Form1_Load with StandbyEvent as its callback and disposed in Dispose.
        /// </summary>
        private Standby _tracker = null;
        /// <summary>
        /// The mouse and keyboard hooks exist only while EnableStandby is on; ForcedStandby creates
        /// and disposes them.
        /// </summary>
        private LowLevelHook _mouseHook = null;
        private LowLevelHook _keyboardHook = null;
        /// <summary>
        /// Guards _lastActive and _idleCount, which are shared by the hook callbacks,
        /// timerStandby_Tick and the Resume branch of StandbyEvent.
        /// </summary>
        private Object _objLock = new Object();
        /// <summary>
        /// Time of the last input. The Disable For menu can set it in the future to postpone the
        /// idle countdown.
        /// </summary>
        private DateTime _lastActive = DateTime.Now;

        private DataGridView dgvApps;
        /// <summary>
        /// Guards _launchApps between the EnterStandby branch that fills it and the Resume branch
        /// that runs and replaces it.
        /// </summary>
        private Object _lockLaunch = new Object();
        /// <summary>
        /// Maps each resume command to its argument string. It is filled when apps are closed for
        /// standby and emptied after the commands are launched on resume.
        /// </summary>
        private Dictionary<string, string> _launchApps = new Dictionary<string, string>();
        private Button btnCancel;
        private Button btnSave;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private OpenFileDialog openFileDialog1;
        private CheckBox chkEnableStandby;
        private System.Windows.Forms.Timer timerStandby;
        private Label label1;
        private Label label2;
        private TextBox txtIdleMin;
        private TextBox txtIdleProc;
        private TextBox txtDiskIdle;
        private Label label3;
        private CheckBox chkForceStandby;
        private ComboBox cbMode;
        private Label label4;
        private TextBox txtNicIdle;
        private Label label5;
        private ToolTip toolTip1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private CheckBox chkMonitorSage;
        private Label label9;
        private TextBox txtIdleCount;
        /// <summary>
        /// Set whenever apps are closed for standby or a suspend is requested. timerStandby_Tick
        /// waits 10 seconds past it before it considers sleeping again.
        /// </summary>
        private DateTime _standbyTime = DateTime.Now;
        /// <summary>
        /// Supplies the CPU, Disk and Network readings that IsIdle compares with IdleProc, IdleDisk
        /// and IdleNetwork.
        /// </summary>
        private PCUsage _usage = new PCUsage();
        private DataGridView dgvSafeApps;
        private Label label12;
        private Label label11;
        private TabPage tabPage3;
        private ComboBox cbLogLevel;
        private Label label13;
        /// <summary>
        /// Count of consecutive qualifying ticks. Input in HookHandler resets it, and so does a
        /// suspend request in timerStandby_Tick.
        /// </summary>
        private int _idleCount = 0;
        private CheckBox chkHandleResChange;
        private CheckBox chkWHSAware;
        private CheckBox chkSleepSage;
        private ToolStripMenuItem disableForToolStripMenuItem;
        private ToolStripMenuItem minToolStripMenuItem;
        private ToolStripMenuItem minToolStripMenuItem1;
        private ToolStripMenuItem minToolStripMenuItem2;
        private ToolStripMenuItem resetToolStripMenuItem;
        private Label label10;
        private TextBox txtIdleResults;
        private Button btnQuery;
        private TextBox txtSagePassword;
        private Label label8;
        private TextBox txtSageUser;
        private Label label7;
        private TextBox txtSageServer;
        private Label label6;
        private CheckBox chkHandleDisplayOnOff;
        private Label label14;
        private TextBox txtOffWidth;
        private Label label15;
        private TextBox txtOffHeight;
        private Label label16;
        private TextBox txtResumeDelay;
        private Label label17;
        private ComboBox cbSpeakerConfig;
        private CheckBox chkSetSpeaker;
        private Button button1;
        private TabPage tabPage4;
        private Label label23;
        private ComboBox cbResetDisplay;
        private Modifiers modResetDisplay;
        private Label label18;
        private ComboBox cbDetectDisplay;
        private Modifiers modDetectDisplay;
        private CheckBox chkMonitorAudio;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the tray icon, its context menu and the four-tab settings dialog. The Disable For
        /// items carry their minutes in Tag ("30", "60", "90", and "0" for Reset and the parent
        /// item), which minToolStripMenuItem_Click parses. timerStandby's 10000 ms interval sets
        /// the polling rate that IdleCount is measured in. Both grids share
        /// dgvApps_CellDoubleClick. Save and Cancel are the form's Accept and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableForToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.minToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.dgvApps = new System.Windows.Forms.DataGridView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.chkEnableStandby = new System.Windows.Forms.CheckBox();
            this.timerStandby = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtIdleMin = new System.Windows.Forms.TextBox();
            this.txtIdleProc = new System.Windows.Forms.TextBox();
            this.txtDiskIdle = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chkForceStandby = new System.Windows.Forms.CheckBox();
            this.cbMode = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtNicIdle = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chkMonitorSage = new System.Windows.Forms.CheckBox();
            this.txtIdleCount = new System.Windows.Forms.TextBox();
            this.dgvSafeApps = new System.Windows.Forms.DataGridView();
            this.chkHandleResChange = new System.Windows.Forms.CheckBox();
            this.chkWHSAware = new System.Windows.Forms.CheckBox();
            this.chkSleepSage = new System.Windows.Forms.CheckBox();
            this.chkHandleDisplayOnOff = new System.Windows.Forms.CheckBox();
            this.txtOffWidth = new System.Windows.Forms.TextBox();
            this.txtOffHeight = new System.Windows.Forms.TextBox();
            this.txtResumeDelay = new System.Windows.Forms.TextBox();
            this.chkSetSpeaker = new System.Windows.Forms.CheckBox();
            this.cbSpeakerConfig = new System.Windows.Forms.ComboBox();
            this.txtSageServer = new System.Windows.Forms.TextBox();
            this.cbResetDisplay = new System.Windows.Forms.ComboBox();
            this.cbDetectDisplay = new System.Windows.Forms.ComboBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.button1 = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.txtIdleResults = new System.Windows.Forms.TextBox();
            this.btnQuery = new System.Windows.Forms.Button();
            this.txtSagePassword = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtSageUser = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cbLogLevel = new System.Windows.Forms.ComboBox();
            this.label13 = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.label18 = new System.Windows.Forms.Label();
            this.modDetectDisplay = new Modifiers();
            this.label23 = new System.Windows.Forms.Label();
            this.modResetDisplay = new Modifiers();
            this.chkMonitorAudio = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvApps)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSafeApps)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settingsToolStripMenuItem,
            this.disableForToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(133, 70);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // disableForToolStripMenuItem
            // 
            this.disableForToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.minToolStripMenuItem,
            this.minToolStripMenuItem1,
            this.minToolStripMenuItem2,
            this.resetToolStripMenuItem});
            this.disableForToolStripMenuItem.Name = "disableForToolStripMenuItem";
            this.disableForToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.disableForToolStripMenuItem.Tag = "0";
            this.disableForToolStripMenuItem.Text = "Disable For";
            this.disableForToolStripMenuItem.Click += new System.EventHandler(this.minToolStripMenuItem_Click);
            // 
            // minToolStripMenuItem
            // 
            this.minToolStripMenuItem.Name = "minToolStripMenuItem";
            this.minToolStripMenuItem.Size = new System.Drawing.Size(110, 22);
            this.minToolStripMenuItem.Tag = "30";
            this.minToolStripMenuItem.Text = "30 Min";
            this.minToolStripMenuItem.Click += new System.EventHandler(this.minToolStripMenuItem_Click);
            // 
            // minToolStripMenuItem1
            // 
            this.minToolStripMenuItem1.Name = "minToolStripMenuItem1";
            this.minToolStripMenuItem1.Size = new System.Drawing.Size(110, 22);
            this.minToolStripMenuItem1.Tag = "60";
            this.minToolStripMenuItem1.Text = "60 Min";
            this.minToolStripMenuItem1.Click += new System.EventHandler(this.minToolStripMenuItem_Click);
            // 
            // minToolStripMenuItem2
            // 
            this.minToolStripMenuItem2.Name = "minToolStripMenuItem2";
            this.minToolStripMenuItem2.Size = new System.Drawing.Size(110, 22);
            this.minToolStripMenuItem2.Tag = "90";
            this.minToolStripMenuItem2.Text = "90 Min";
            this.minToolStripMenuItem2.Click += new System.EventHandler(this.minToolStripMenuItem_Click);
            // 
            // resetToolStripMenuItem
            // 
            this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            this.resetToolStripMenuItem.Size = new System.Drawing.Size(110, 22);
            this.resetToolStripMenuItem.Tag = "0";
            this.resetToolStripMenuItem.Text = "Reset";
            this.resetToolStripMenuItem.Click += new System.EventHandler(this.minToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "StandbyHelper";
            this.notifyIcon1.Visible = true;
            // 
            // dgvApps
            // 
            this.dgvApps.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvApps.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvApps.Location = new System.Drawing.Point(8, 23);
            this.dgvApps.Name = "dgvApps";
            this.dgvApps.Size = new System.Drawing.Size(502, 98);
            this.dgvApps.TabIndex = 1;
            this.toolTip1.SetToolTip(this.dgvApps, "Close \"Standby\" application when PC enters standby.  If \"Standby\" application was running, execute \"Resume\" application when PC wakes.");
            this.dgvApps.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvApps_CellDoubleClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(436, 287);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.toolTip1.SetToolTip(this.btnCancel, "Cancel changes");
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(355, 287);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "Save";
            this.toolTip1.SetToolTip(this.btnSave, "Save settings");
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "Exe|*.exe|CMD|*.cmd|All Files|*.*";
            // 
            // chkEnableStandby
            // 
            this.chkEnableStandby.AutoSize = true;
            this.chkEnableStandby.Location = new System.Drawing.Point(16, 166);
            this.chkEnableStandby.Name = "chkEnableStandby";
            this.chkEnableStandby.Size = new System.Drawing.Size(137, 17);
            this.chkEnableStandby.TabIndex = 4;
            this.chkEnableStandby.Text = "Enable Sleep Requests";
            this.toolTip1.SetToolTip(this.chkEnableStandby, "Enable usage monitoring and triggering sleep");
            this.chkEnableStandby.UseVisualStyleBackColor = true;
            // 
            // timerStandby
            // 
            this.timerStandby.Interval = 10000;
            this.timerStandby.Tick += new System.EventHandler(this.timerStandby_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Idle Min:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(188, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Idle Proc %:";
            // 
            // txtIdleMin
            // 
            this.txtIdleMin.Location = new System.Drawing.Point(114, 10);
            this.txtIdleMin.Name = "txtIdleMin";
            this.txtIdleMin.Size = new System.Drawing.Size(35, 20);
            this.txtIdleMin.TabIndex = 7;
            this.toolTip1.SetToolTip(this.txtIdleMin, "Minutes with no mouse/keyboard activity before usage is tested for triggering sleep.");
            // 
            // txtIdleProc
            // 
            this.txtIdleProc.Location = new System.Drawing.Point(290, 10);
            this.txtIdleProc.Name = "txtIdleProc";
            this.txtIdleProc.Size = new System.Drawing.Size(35, 20);
            this.txtIdleProc.TabIndex = 8;
            this.toolTip1.SetToolTip(this.txtIdleProc, "CPU % considered idle");
            // 
            // txtDiskIdle
            // 
            this.txtDiskIdle.Location = new System.Drawing.Point(465, 10);
            this.txtDiskIdle.Name = "txtDiskIdle";
            this.txtDiskIdle.Size = new System.Drawing.Size(35, 20);
            this.txtDiskIdle.TabIndex = 11;
            this.toolTip1.SetToolTip(this.txtDiskIdle, "Disk I/O considered idle");
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(363, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Idle Disk (KB/sec):";
            // 
            // chkForceStandby
            // 
            this.chkForceStandby.AutoSize = true;
            this.chkForceStandby.Location = new System.Drawing.Point(181, 166);
            this.chkForceStandby.Name = "chkForceStandby";
            this.chkForceStandby.Size = new System.Drawing.Size(83, 17);
            this.chkForceStandby.TabIndex = 12;
            this.chkForceStandby.Text = "Force Sleep";
            this.toolTip1.SetToolTip(this.chkForceStandby, "Will sleep request be forced (i.e. other applications can't prohibit)");
            this.chkForceStandby.UseVisualStyleBackColor = true;
            // 
            // cbMode
            // 
            this.cbMode.FormattingEnabled = true;
            this.cbMode.Location = new System.Drawing.Point(382, 36);
            this.cbMode.Name = "cbMode";
            this.cbMode.Size = new System.Drawing.Size(118, 21);
            this.cbMode.TabIndex = 13;
            this.toolTip1.SetToolTip(this.cbMode, "Sleep mode requested");
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(339, 39);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(37, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Mode:";
            // 
            // txtNicIdle
            // 
            this.txtNicIdle.Location = new System.Drawing.Point(290, 36);
            this.txtNicIdle.Name = "txtNicIdle";
            this.txtNicIdle.Size = new System.Drawing.Size(35, 20);
            this.txtNicIdle.TabIndex = 17;
            this.toolTip1.SetToolTip(this.txtNicIdle, "NIC I/O considered idle");
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(188, 39);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(93, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "Idle NIC (KB/sec):";
            // 
            // chkMonitorSage
            // 
            this.chkMonitorSage.AutoSize = true;
            this.chkMonitorSage.Location = new System.Drawing.Point(16, 189);
            this.chkMonitorSage.Name = "chkMonitorSage";
            this.chkMonitorSage.Size = new System.Drawing.Size(89, 17);
            this.chkMonitorSage.TabIndex = 24;
            this.chkMonitorSage.Text = "Monitor Sage";
            this.toolTip1.SetToolTip(this.chkMonitorSage, "Will sleep request be forced (i.e. other applications can't prohibit)");
            this.chkMonitorSage.UseVisualStyleBackColor = true;
            // 
            // txtIdleCount
            // 
            this.txtIdleCount.Location = new System.Drawing.Point(114, 36);
            this.txtIdleCount.Name = "txtIdleCount";
            this.txtIdleCount.Size = new System.Drawing.Size(35, 20);
            this.txtIdleCount.TabIndex = 26;
            this.toolTip1.SetToolTip(this.txtIdleCount, "Number of iterations at \"Idle\" before sleep is triggered");
            // 
            // dgvSafeApps
            // 
            this.dgvSafeApps.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSafeApps.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSafeApps.Location = new System.Drawing.Point(8, 145);
            this.dgvSafeApps.Name = "dgvSafeApps";
            this.dgvSafeApps.Size = new System.Drawing.Size(502, 92);
            this.dgvSafeApps.TabIndex = 4;
            this.toolTip1.SetToolTip(this.dgvSafeApps, "Do not trigger sleep when one of these applications is open");
            this.dgvSafeApps.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvApps_CellDoubleClick);
            // 
            // chkHandleResChange
            // 
            this.chkHandleResChange.AutoSize = true;
            this.chkHandleResChange.Location = new System.Drawing.Point(345, 166);
            this.chkHandleResChange.Name = "chkHandleResChange";
            this.chkHandleResChange.Size = new System.Drawing.Size(158, 17);
            this.chkHandleResChange.TabIndex = 28;
            this.chkHandleResChange.Text = "Handle Resolution Changes";
            this.toolTip1.SetToolTip(this.chkHandleResChange, "Close/restart applications when screen resolution changes.");
            this.chkHandleResChange.UseVisualStyleBackColor = true;
            // 
            // chkWHSAware
            // 
            this.chkWHSAware.AutoSize = true;
            this.chkWHSAware.Location = new System.Drawing.Point(345, 189);
            this.chkWHSAware.Name = "chkWHSAware";
            this.chkWHSAware.Size = new System.Drawing.Size(85, 17);
            this.chkWHSAware.TabIndex = 29;
            this.chkWHSAware.Text = "WHS Aware";
            this.toolTip1.SetToolTip(this.chkWHSAware, "Use WHS backup status to make standby decisions.");
            this.chkWHSAware.UseVisualStyleBackColor = true;
            // 
            // chkSleepSage
            // 
            this.chkSleepSage.AutoSize = true;
            this.chkSleepSage.Location = new System.Drawing.Point(181, 189);
            this.chkSleepSage.Name = "chkSleepSage";
            this.chkSleepSage.Size = new System.Drawing.Size(81, 17);
            this.chkSleepSage.TabIndex = 30;
            this.chkSleepSage.Text = "Sleep Sage";
            this.toolTip1.SetToolTip(this.chkSleepSage, "Ask SageTV to sleep instead of closing it on standby.");
            this.chkSleepSage.UseVisualStyleBackColor = true;
            // 
            // chkHandleDisplayOnOff
            // 
            this.chkHandleDisplayOnOff.AutoSize = true;
            this.chkHandleDisplayOnOff.Location = new System.Drawing.Point(16, 212);
            this.chkHandleDisplayOnOff.Name = "chkHandleDisplayOnOff";
            this.chkHandleDisplayOnOff.Size = new System.Drawing.Size(133, 17);
            this.chkHandleDisplayOnOff.TabIndex = 31;
            this.chkHandleDisplayOnOff.Text = "Handle Display On/Off";
            this.toolTip1.SetToolTip(this.chkHandleDisplayOnOff, "Close/restart applications when turns off/on.");
            this.chkHandleDisplayOnOff.UseVisualStyleBackColor = true;
            // 
            // txtOffWidth
            // 
            this.txtOffWidth.Location = new System.Drawing.Point(114, 62);
            this.txtOffWidth.Name = "txtOffWidth";
            this.txtOffWidth.Size = new System.Drawing.Size(35, 20);
            this.txtOffWidth.TabIndex = 35;
            this.toolTip1.SetToolTip(this.txtOffWidth, "Screen width when the display is off.    Enter 0 to handle all changes.");
            // 
            // txtOffHeight
            // 
            this.txtOffHeight.Location = new System.Drawing.Point(290, 62);
            this.txtOffHeight.Name = "txtOffHeight";
            this.txtOffHeight.Size = new System.Drawing.Size(35, 20);
            this.txtOffHeight.TabIndex = 37;
            this.toolTip1.SetToolTip(this.txtOffHeight, "Screen height when the display is off.    Enter 0 to handle all changes.");
            // 
            // txtResumeDelay
            // 
            this.txtResumeDelay.Location = new System.Drawing.Point(464, 62);
            this.txtResumeDelay.Name = "txtResumeDelay";
            this.txtResumeDelay.Size = new System.Drawing.Size(35, 20);
            this.txtResumeDelay.TabIndex = 39;
            this.toolTip1.SetToolTip(this.txtResumeDelay, "Number of milliseconds to pause before executing resume action.");
            // 
            // chkSetSpeaker
            // 
            this.chkSetSpeaker.AutoSize = true;
            this.chkSetSpeaker.Location = new System.Drawing.Point(181, 212);
            this.chkSetSpeaker.Name = "chkSetSpeaker";
            this.chkSetSpeaker.Size = new System.Drawing.Size(118, 17);
            this.chkSetSpeaker.TabIndex = 40;
            this.chkSetSpeaker.Text = "Set Speaker Config";
            this.toolTip1.SetToolTip(this.chkSetSpeaker, "Set speaker config on resume.");
            this.chkSetSpeaker.UseVisualStyleBackColor = true;
            // 
            // cbSpeakerConfig
            // 
            this.cbSpeakerConfig.FormattingEnabled = true;
            this.cbSpeakerConfig.Location = new System.Drawing.Point(381, 88);
            this.cbSpeakerConfig.Name = "cbSpeakerConfig";
            this.cbSpeakerConfig.Size = new System.Drawing.Size(118, 21);
            this.cbSpeakerConfig.TabIndex = 41;
            this.toolTip1.SetToolTip(this.cbSpeakerConfig, "Number of speakers");
            // 
            // txtSageServer
            // 
            this.txtSageServer.Location = new System.Drawing.Point(85, 48);
            this.txtSageServer.Name = "txtSageServer";
            this.txtSageServer.Size = new System.Drawing.Size(415, 20);
            this.txtSageServer.TabIndex = 30;
            this.toolTip1.SetToolTip(this.txtSageServer, "Web address of the SageTV servers sagex instance.");
            // 
            // cbResetDisplay
            // 
            this.cbResetDisplay.FormattingEnabled = true;
            this.cbResetDisplay.Location = new System.Drawing.Point(107, 13);
            this.cbResetDisplay.Name = "cbResetDisplay";
            this.cbResetDisplay.Size = new System.Drawing.Size(245, 21);
            this.cbResetDisplay.TabIndex = 23;
            this.toolTip1.SetToolTip(this.cbResetDisplay, "Key to handle to turn the display off/on");
            // 
            // cbDetectDisplay
            // 
            this.cbDetectDisplay.FormattingEnabled = true;
            this.cbDetectDisplay.Location = new System.Drawing.Point(107, 64);
            this.cbDetectDisplay.Name = "cbDetectDisplay";
            this.cbDetectDisplay.Size = new System.Drawing.Size(245, 21);
            this.cbDetectDisplay.TabIndex = 26;
            this.toolTip1.SetToolTip(this.cbDetectDisplay, "Key to handle to turn the display off/on");
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Location = new System.Drawing.Point(7, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(524, 269);
            this.tabControl1.TabIndex = 18;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dgvSafeApps);
            this.tabPage1.Controls.Add(this.label12);
            this.tabPage1.Controls.Add(this.label11);
            this.tabPage1.Controls.Add(this.dgvApps);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(516, 243);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Applications";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(7, 129);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(92, 13);
            this.label12.TabIndex = 3;
            this.label12.Text = "Safe Applications:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(7, 6);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(96, 13);
            this.label11.TabIndex = 2;
            this.label11.Text = "Close Applications:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.chkMonitorAudio);
            this.tabPage2.Controls.Add(this.label17);
            this.tabPage2.Controls.Add(this.cbSpeakerConfig);
            this.tabPage2.Controls.Add(this.chkSetSpeaker);
            this.tabPage2.Controls.Add(this.label16);
            this.tabPage2.Controls.Add(this.txtResumeDelay);
            this.tabPage2.Controls.Add(this.label15);
            this.tabPage2.Controls.Add(this.txtOffHeight);
            this.tabPage2.Controls.Add(this.label14);
            this.tabPage2.Controls.Add(this.txtOffWidth);
            this.tabPage2.Controls.Add(this.chkHandleDisplayOnOff);
            this.tabPage2.Controls.Add(this.chkSleepSage);
            this.tabPage2.Controls.Add(this.chkWHSAware);
            this.tabPage2.Controls.Add(this.chkHandleResChange);
            this.tabPage2.Controls.Add(this.label9);
            this.tabPage2.Controls.Add(this.txtIdleCount);
            this.tabPage2.Controls.Add(this.chkMonitorSage);
            this.tabPage2.Controls.Add(this.txtDiskIdle);
            this.tabPage2.Controls.Add(this.chkEnableStandby);
            this.tabPage2.Controls.Add(this.txtNicIdle);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.txtIdleMin);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.txtIdleProc);
            this.tabPage2.Controls.Add(this.cbMode);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.chkForceStandby);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(516, 243);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Monitoring";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(338, 91);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(40, 13);
            this.label17.TabIndex = 42;
            this.label17.Text = "Config:";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(362, 65);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(79, 13);
            this.label16.TabIndex = 38;
            this.label16.Text = "Resume Delay:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(189, 65);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(95, 13);
            this.label15.TabIndex = 36;
            this.label15.Text = "Off Screen Height:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(13, 65);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(92, 13);
            this.label14.TabIndex = 34;
            this.label14.Text = "Off Screen Width:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(13, 39);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(58, 13);
            this.label9.TabIndex = 25;
            this.label9.Text = "Idle Count:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.button1);
            this.tabPage3.Controls.Add(this.label10);
            this.tabPage3.Controls.Add(this.txtIdleResults);
            this.tabPage3.Controls.Add(this.btnQuery);
            this.tabPage3.Controls.Add(this.txtSagePassword);
            this.tabPage3.Controls.Add(this.label8);
            this.tabPage3.Controls.Add(this.txtSageUser);
            this.tabPage3.Controls.Add(this.label7);
            this.tabPage3.Controls.Add(this.txtSageServer);
            this.tabPage3.Controls.Add(this.label6);
            this.tabPage3.Controls.Add(this.cbLogLevel);
            this.tabPage3.Controls.Add(this.label13);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(516, 243);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Misc.";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(13, 205);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 37;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(10, 129);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(40, 13);
            this.label10.TabIndex = 36;
            this.label10.Text = "Result:";
            // 
            // txtIdleResults
            // 
            this.txtIdleResults.Location = new System.Drawing.Point(85, 126);
            this.txtIdleResults.Name = "txtIdleResults";
            this.txtIdleResults.ReadOnly = true;
            this.txtIdleResults.Size = new System.Drawing.Size(334, 20);
            this.txtIdleResults.TabIndex = 31;
            // 
            // btnQuery
            // 
            this.btnQuery.Location = new System.Drawing.Point(425, 124);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.Size = new System.Drawing.Size(75, 23);
            this.btnQuery.TabIndex = 28;
            this.btnQuery.Text = "Query";
            this.btnQuery.UseVisualStyleBackColor = true;
            this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
            // 
            // txtSagePassword
            // 
            this.txtSagePassword.Location = new System.Drawing.Point(85, 100);
            this.txtSagePassword.Name = "txtSagePassword";
            this.txtSagePassword.PasswordChar = '*';
            this.txtSagePassword.Size = new System.Drawing.Size(415, 20);
            this.txtSagePassword.TabIndex = 35;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 103);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(56, 13);
            this.label8.TabIndex = 34;
            this.label8.Text = "Password:";
            // 
            // txtSageUser
            // 
            this.txtSageUser.Location = new System.Drawing.Point(85, 74);
            this.txtSageUser.Name = "txtSageUser";
            this.txtSageUser.Size = new System.Drawing.Size(415, 20);
            this.txtSageUser.TabIndex = 33;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(10, 77);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(63, 13);
            this.label7.TabIndex = 32;
            this.label7.Text = "User Name:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 51);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(69, 13);
            this.label6.TabIndex = 29;
            this.label6.Text = "Sage Server:";
            // 
            // cbLogLevel
            // 
            this.cbLogLevel.FormattingEnabled = true;
            this.cbLogLevel.Location = new System.Drawing.Point(78, 12);
            this.cbLogLevel.Name = "cbLogLevel";
            this.cbLogLevel.Size = new System.Drawing.Size(134, 21);
            this.cbLogLevel.TabIndex = 1;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(10, 15);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(57, 13);
            this.label13.TabIndex = 0;
            this.label13.Text = "Log Level:";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.label18);
            this.tabPage4.Controls.Add(this.cbDetectDisplay);
            this.tabPage4.Controls.Add(this.modDetectDisplay);
            this.tabPage4.Controls.Add(this.label23);
            this.tabPage4.Controls.Add(this.cbResetDisplay);
            this.tabPage4.Controls.Add(this.modResetDisplay);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(516, 243);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Other Actions";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(13, 67);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(79, 13);
            this.label18.TabIndex = 27;
            this.label18.Text = "Detect Display:";
            // 
            // modDetectDisplay
            // 
            this.modDetectDisplay.Location = new System.Drawing.Point(16, 91);
            this.modDetectDisplay.ModifiedBy = KeyModifier.None;
            this.modDetectDisplay.Name = "modDetectDisplay";
            this.modDetectDisplay.Size = new System.Drawing.Size(270, 18);
            this.modDetectDisplay.TabIndex = 25;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(13, 16);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(75, 13);
            this.label23.TabIndex = 24;
            this.label23.Text = "Reset Display:";
            // 
            // modResetDisplay
            // 
            this.modResetDisplay.Location = new System.Drawing.Point(16, 40);
            this.modResetDisplay.ModifiedBy = KeyModifier.None;
            this.modResetDisplay.Name = "modResetDisplay";
            this.modResetDisplay.Size = new System.Drawing.Size(270, 18);
            this.modResetDisplay.TabIndex = 0;
            // 
            // chkMonitorAudio
            // 
            this.chkMonitorAudio.AutoSize = true;
            this.chkMonitorAudio.Location = new System.Drawing.Point(345, 212);
            this.chkMonitorAudio.Name = "chkMonitorAudio";
            this.chkMonitorAudio.Size = new System.Drawing.Size(120, 17);
            this.chkMonitorAudio.TabIndex = 43;
            this.chkMonitorAudio.Text = "Monitor Audio Level";
            this.toolTip1.SetToolTip(this.chkMonitorAudio, "Use audio device level to detect idleness.");
            this.chkMonitorAudio.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(536, 322);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.Text = "Standby Helper";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvApps)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSafeApps)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Use to determine if the machine is idle
        /// </summary>
        private bool IsIdle
        {
            // Reads all three usage counters first, so each is logged on every evaluation,
            // including when the result is false.
            get
            {
                float fCPUUsage = _usage.CPU;
                float fHDUsage = _usage.Disk;
                float fNICUsage = _usage.Network;

                FileLogger.Log(FileLoggerLevel.Verbose, "IsIdle CPU: {0} Disk: {1} Network: {2}", fCPUUsage, fHDUsage, fNICUsage);
                // The && chain stops early, so the network queries in IsSageIdle run only when
                // CPU, disk and NIC are all below their thresholds. Each comparison is strict:
                // with IdleProc 10, a CPU reading of exactly 10 counts as busy.
                return fCPUUsage < _mySett.IdleProc && 
                    fHDUsage < _mySett.IdleDisk && 
                    fNICUsage < _mySett.IdleNetwork &&
                    IsSageIdle;
            }
        }

        /// <summary>
        /// Get SageTV status and query SageTV server to see if machine is busy
        /// </summary>
        private bool IsSageIdle
        {
            // Asks the server four questions in turn: current recordings, connected clients, UI
            // contexts and scheduled airings. It returns false at the first sign of activity. An
            // empty response body skips that question instead of failing it.
            get
            {
                try
                {
                    FileLogger.Log(FileLoggerLevel.Verbose, "IsSageIdle Monitor: {0}", _mySett.MonitorSage);
                    if (_mySett.MonitorSage)
                    {
                        XmlDocument xmlReturn = new XmlDocument();
                        // With no resolver, Load does not fetch external DTDs or entities that the
                        // response refers to. The same setting is repeated each time a new
                        // document is created below.
                        xmlReturn.XmlResolver = null;

                        byte[] bData;
                        // One client with the configured user and password serves all four
                        // requests and is disposed when the using block ends.
                        DtbWebClient request = new DtbWebClient(_mySett.SageUser, _mySett.SagePassword);
                        using (request)
                        {
                            //Check to see if we are recording anything
                            bData = request.DownloadData(string.Format("{0}/sagex/api?c=GetCurrentlyRecordingMediaFiles", _mySett.SageServer));
                            if (bData.Length > 0)
                            {
                                using (MemoryStream ms = new MemoryStream(bData))
                                {
                                    xmlReturn.Load(ms);
                                }

                                if (xmlReturn != null && xmlReturn.HasChildNodes)
                                {
                                    // Any MediaFile element under Result means a recording is in
                                    // progress, so the machine is treated as busy.
                                    XmlNodeList records = xmlReturn.SelectNodes("/Result/MediaFile");

                                    if (records.Count > 0)
                                    {
                                        FileLogger.Log(FileLoggerLevel.Verbose, "Sage is recording");
                                        return false;
                                    }
                                }

                                // Each later query loads into a newly created, resolver-free
                                // document.
                                xmlReturn = new XmlDocument();
                                xmlReturn.XmlResolver = null;
                            }

                            //Check to see if any other than localhost is connected to the server
                            bData = request.DownloadData(string.Format("{0}/sagex/api?c=GetConnectedClients", _mySett.SageServer));
                            if (bData.Length > 0)
                            {
                                using (MemoryStream ms = new MemoryStream(bData))
                                {
                                    xmlReturn.Load(ms);
                                }

                                if (xmlReturn != null && xmlReturn.HasChildNodes)
                                {
                                    XmlNodeList records = xmlReturn.SelectNodes("/Result/Item");

                                    foreach (XmlNode node in records)
                                    {
                                        string strNodeText = node.InnerText;

                                        if (strNodeText.IndexOf("127.0.0.1") < 0)
                                        {
                                            FileLogger.Log(FileLoggerLevel.Verbose, "A non-local SageTV Client is connected: {0}", strNodeText);
                                            return false;
                                        }
                                    }
                                }

                                xmlReturn = new XmlDocument();
                                xmlReturn.XmlResolver = null;
                            }

                            //Check to see if there are any extenders in use
                            bData = request.DownloadData(string.Format("{0}/sagex/api?c=GetUIContextNames", _mySett.SageServer));
                            if (bData.Length > 0)
                            {
                                using (MemoryStream ms = new MemoryStream(bData))
                                {
                                    xmlReturn.Load(ms);
                                }

                                if (xmlReturn != null && xmlReturn.HasChildNodes)
                                {
                                    // Any Item in the UI context list is taken as an extender in
                                    // use. Only the first item is logged.
                                    XmlNodeList records = xmlReturn.SelectNodes("/Result/Item");

                                    if (records.Count > 0)
                                    {
                                        FileLogger.Log(FileLoggerLevel.Verbose, "A SageTV extender is connected: {0}", records[0].InnerText);
                                        return false;
                                    }
                                }

                                xmlReturn = new XmlDocument();
                                xmlReturn.XmlResolver = null;
                            }

                            //Check to see if sage is recording within 15 minutes
                            bData = request.DownloadData(string.Format("{0}/sagex/api?c=GetScheduledRecordings",_mySett.SageServer));
                            if (bData.Length > 0)
                            {
                                using (MemoryStream ms = new MemoryStream(bData))
                                {
                                    xmlReturn.Load(ms);
                                }

                                if (xmlReturn != null && xmlReturn.HasChildNodes)
                                {
                                    XmlNodeList records = xmlReturn.SelectNodes("/Result/Airing");

                                    if (records.Count > 0)
                                    {
                                        foreach (XmlNode node in records)
                                        {
                                            // Only the first AiringStartTime child of each Airing
                                            // is examined, because the break below leaves the
                                            // inner loop after it.
                                            for (int i = 0; i < node.ChildNodes.Count; i++)
                                            {
                                                if (node.ChildNodes[i].Name == "AiringStartTime")
                                                {
                                                    //Get the airing time
                                                    long ticks = Convert.ToInt64(node.ChildNodes[i].InnerText);

                                                    //Convert the time to utc
                                                    DateTime aTime = new DateTime(ticks1970 + (ticks * 10000)).ToLocalTime();

                                                    //If the time is within 15 minutes then don't try to sleep
                                                    if (aTime < DateTime.Now.AddMinutes(15))
                                                        return false;

                                                    // A start time of 15 minutes or more from now does
                                                    // not block sleep, so later airings are still
                                                    // checked. For example, an airing starting in 10
                                                    // minutes returns false, and so does one that has
                                                    // already started, because its time is also earlier
                                                    // than now plus 15 minutes.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                xmlReturn = new XmlDocument();
                                xmlReturn.XmlResolver = null;
                            }
                        }
                    }

                    // Reached when MonitorSage is off or when no query showed activity.
                    return true;
                }
                catch (Exception e)
                {
                    // Any failure counts as busy: an unreachable server, bad XML or a non-numeric
                    // start time. A broken connection therefore keeps the machine awake.
                    FileLogger.Log(FileLoggerLevel.Error, "Error getting SageTV status: {0}", e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Check to see if a safe application is running
        /// </summary>
        private bool IsSafeAppRunning
        {
            // Matches running processes by file name without extension, so "C:\Apps\Player.exe"
            // matches any process named "Player" wherever it was started from.
            get
            {
                bool retValue = false;

                FileLogger.Log(FileLoggerLevel.Verbose, "IsSafeAppRunning");

                if (_mySett.SafeApplications != null && _mySett.SafeApplications.Count > 0)
                {
                    foreach (string strApp in _mySett.SafeApplications)
                    {
                        Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strApp));
                        FileLogger.Log(FileLoggerLevel.Verbose, "IsSafeAppRunning App: {0}", strApp);

                        if (processes.Length > 0)
                        {
                            FileLogger.Log(FileLoggerLevel.Normal, "Found Safe App: {0}", Path.GetFileNameWithoutExtension(strApp));
                            // The loop does not stop at the first match, so every running safe app
                            // is logged and every returned Process object is disposed.
                            for (int i = 0; i < processes.Length; i++)
                            {
                                retValue = true;
                                processes[i].Dispose();
                            }
                        }
                    }
                }

                return retValue;
            }
        }

        /// <summary>
        /// Fills the dropdowns before any value is selected in them. It then migrates settings,
        /// captures the startup screen size, hooks display events, copies settings into the
        /// controls, and finally starts the tracker, idle monitoring and hotkeys.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
             //Populate the key drop downs
            cbResetDisplay.Items.Add("Not Set");
            // "Not Set" is the first item in both key lists. btnSave_Click maps it to -1, and
            // RegisterHotKeys skips any key that is not positive.
            cbDetectDisplay.Items.Add("Not Set");
            foreach (string strKey in Enum.GetNames(typeof(Keys)))
            {
                cbResetDisplay.Items.Add(strKey);
                cbDetectDisplay.Items.Add(strKey);
            }

            // These combos hold enum names, so Enum.Parse in btnSave_Click can turn the selected
            // text back into the number that is stored.
            cbMode.DataSource = Enum.GetNames(typeof(System.Windows.Forms.PowerState));
            cbLogLevel.DataSource = Enum.GetNames(typeof(FileLoggerLevel));
            cbSpeakerConfig.DataSource = Enum.GetNames(typeof(Speakers));

            // Upgrade runs only while NeedsUpdate is set. Clearing the flag and saving stops later
            // starts from repeating it.
            if (_mySett.NeedsUpdate)
            {
                _mySett.Upgrade();
                _mySett.NeedsUpdate = false;
                _mySett.Save();
            }

            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            FileLogger.Log(FileLoggerLevel.Important, "Screen Size - Width: {0} Height: {1}", Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);

            // The bounds captured here are the baseline that resolution handling compares against
            // when no Off size is configured.
            lock (_objLockScreen)
            {
                _screen = Screen.PrimaryScreen.Bounds;
            }

            // Display power changes go to _dps_PowerChanged, which reuses StandbyEvent to close or
            // restart apps.
            _dps = new DisplayPowerState();
            _dps.DisplayChange += new EventHandler(_dps_PowerChanged);

            openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            dgvApps.DataSource = GetAppList();
            dgvSafeApps.DataSource = GetSafeAppList();
            chkEnableStandby.Checked = _mySett.EnableStandby;
            txtIdleMin.Text = _mySett.IdleMin.ToString();
            txtIdleProc.Text = _mySett.IdleProc.ToString();
            txtDiskIdle.Text = _mySett.IdleDisk.ToString();
            txtNicIdle.Text = _mySett.IdleNetwork.ToString();
            chkForceStandby.Checked = _mySett.ForceStandby;
            chkMonitorSage.Checked = _mySett.MonitorSage;
            txtSageServer.Text = _mySett.SageServer;
            txtSageUser.Text = _mySett.SageUser;
            txtSagePassword.Text = _mySett.SagePassword;
            txtIdleCount.Text = _mySett.IdleCount.ToString();
            chkHandleResChange.Checked = _mySett.HandleResolutionChanges;
            chkWHSAware.Checked = _mySett.WHSAware;
            chkSleepSage.Checked = _mySett.SleepSage;
            chkHandleDisplayOnOff.Checked = _mySett.HandleDisplayOnOff;
            txtOffWidth.Text = _mySett.OffWidth.ToString();
            txtOffHeight.Text = _mySett.OffHeight.ToString();
            txtResumeDelay.Text = _mySett.ResumeDelay.ToString();
            chkSetSpeaker.Checked = _mySett.SetSpeakers;
            chkMonitorAudio.Checked = _mySett.MonitorAudioLevel;
            // Stored integers are cast back to their enums and shown as names, which are the same
            // strings the DataSource lists contain.
            cbSpeakerConfig.Text = ((Speakers)_mySett.SpeakerCount).ToString();
            cbMode.Text = ((System.Windows.Forms.PowerState)_mySett.SleepMode).ToString();
            cbLogLevel.Text = ((FileLoggerLevel)_mySett.FileLoggerLevel).ToString();

            //Set current key bindings
            if (_mySett.ResetDisplayKey == -1)
                cbResetDisplay.SelectedItem = "Not Set";
            else
                cbResetDisplay.SelectedItem = Enum.GetName(typeof(Keys),_mySett.ResetDisplayKey);
            // A ResetDisplayKey of -1 selects "Not Set" above; any other value selects its Keys
            // name. The modifier is restored separately.
            modResetDisplay.ModifiedBy = (KeyModifier)_mySett.ResetKeyModifier;

            if (_mySett.DetectDisplayKey == -1)
                cbDetectDisplay.SelectedItem = "Not Set";
            else
                cbDetectDisplay.SelectedItem = Enum.GetName(typeof(Keys), _mySett.DetectDisplayKey);
            modDetectDisplay.ModifiedBy = (KeyModifier)_mySett.DetectDisplayModifier;

            MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
            // The default multimedia playback endpoint is captured once here. IsAudioIdle reads
            // its peak meter when MonitorAudioLevel is on.
            _audioDevice = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);

            // The tracker is created before ForcedStandby, which starts the hooks and timer only
            // when EnableStandby is set. Hotkeys are registered last.
            _tracker = new Standby(new StandbyEventHandler(StandbyEvent));
            ForcedStandby();
            RegisterHotKeys();
        }

        /// <summary>
        /// Close or resume monitored applications when the display turns off or on
        /// </summary>
        private void _dps_PowerChanged(object sender, EventArgs e)
        {
            // Display on maps to Resume and display off maps to EnterStandby, so turning the
            // screen off closes the configured apps exactly as sleeping would.
            FileLogger.Log(FileLoggerLevel.Verbose, "Display power change. Power on = {0}", _dps.DisplayOn);

            if (_mySett.HandleDisplayOnOff)
            {
                FileLogger.Log(FileLoggerLevel.Verbose, "Handle the display on/off change");
                if (_dps.DisplayOn)
                    StandbyEvent(this, new StandbyEventArgs(PowerStateNotification.Resume));
                else
                    StandbyEvent(this, new StandbyEventArgs(PowerStateNotification.EnterStandby));
            }
        }

        /// <summary>
        /// Log the available resolutions
        /// </summary>
        private void SetDefaultRes(object notused)
        {
            // Only logs the modes that Display reports. It runs on a thread-pool thread queued
            // from SystemEvents_DisplaySettingsChanged.
            FileLogger.Log(FileLoggerLevel.Verbose, "SetDefaultRes");
            List<Resolution> resolutions = Display.Instance.GetResolutions();
            foreach (Resolution res in resolutions)
                FileLogger.Log(FileLoggerLevel.Verbose, "Res: {0}", res.ToString());
        }

        /// <summary>
        /// Force the screen to reset
        /// </summary>
        public void ResetDisplay(object notUsed)
        {
            try
            {
                // With SC_MONITORPOWER, an lParam of 2 turns monitors off and -1 turns them on, so
                // the pair broadcast to all top-level windows power-cycles the display.
                NativeMethods.SendMessage(NativeMethods.HWND_BROADCAST, WM.SYSCOMMAND, NativeMethods.SystemMenuCommands.SC_MONITORPOWER, (IntPtr)2);
                NativeMethods.SendMessage(NativeMethods.HWND_BROADCAST, WM.SYSCOMMAND, NativeMethods.SystemMenuCommands.SC_MONITORPOWER, (IntPtr)(-1));
            }
            catch (Exception e)
            {
                FileLogger.Log(FileLoggerLevel.Error, "ResetDisplay Error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Mimic the user going into display settings and hitting "Detect"
        /// </summary>
        /// <param name="notUsed"></param>
        public void DetectDisplay(object notUsed)
        {
            // Opens the display control panel, walks down a fixed chain of window classes to the
            // dialog's Detect button, clicks it, waits two seconds and closes the dialog. Each
            // step depends on the one before; if any window is not found, it gives up without
            // logging.
            try
            {
                FileLogger.Log(FileLoggerLevel.Verbose, "DetectDisplay");
                using (Process p = new Process())
                {
                    p.StartInfo.WorkingDirectory = Environment.SystemDirectory;
                    p.StartInfo.FileName = "rundll32.exe";
                    p.StartInfo.Arguments = "shell32.dll,Control_RunDLL desk.cpl";
                    if (p.Start())
                    {
                        IntPtr mainWindow = IntPtr.Zero;
                        IntPtr childWindow = IntPtr.Zero;
                        // Polls every 100 ms, for up to 10 seconds, until the Screen Resolution
                        // window appears. This runs on a thread-pool thread, queued from WndProc.
                        for (int tries = 0; mainWindow == IntPtr.Zero && tries < 100; tries++)
                        {
                            Thread.Sleep(100);
                            mainWindow = NativeMethods.FindWindow("CabinetWClass", "Screen Resolution");
                        }

                        if (mainWindow == IntPtr.Zero)
                            return;

                        FileLogger.Log(FileLoggerLevel.Verbose, "Found CabinetWClass");
                        // Each FindWindowByName call can poll for up to 10 seconds, so a missing
                        // level can make the whole chain take about a minute before it stops.
                        childWindow = FindWindowByName(mainWindow, IntPtr.Zero, "ShellTabWindowClass", "Screen Resolution");
                        if (childWindow != IntPtr.Zero)
                        {
                            FileLogger.Log(FileLoggerLevel.Verbose, "Found ShellTabWindowClass");
                            childWindow = FindWindowByName(childWindow, IntPtr.Zero, "DUIViewWndClassName", string.Empty);
                            if (childWindow != IntPtr.Zero)
                            {
                                FileLogger.Log(FileLoggerLevel.Verbose, "Found DUIViewWndClassName");
                                childWindow = FindWindowByName(childWindow, IntPtr.Zero, "DirectUIHWND", string.Empty);
                                if (childWindow != IntPtr.Zero)
                                {
                                    FileLogger.Log(FileLoggerLevel.Verbose, "Found DirectUIHWND");
                                    childWindow = FindWindowByName(childWindow, IntPtr.Zero, "CtrlNotifySink", string.Empty);
                                    if (childWindow != IntPtr.Zero)
                                    {
                                        FileLogger.Log(FileLoggerLevel.Verbose, "Found CtrlNotifySink");
                                        childWindow = FindWindowByName(childWindow, IntPtr.Zero, "XBabyHost", string.Empty);
                                        if (childWindow != IntPtr.Zero)
                                        {
                                            FileLogger.Log(FileLoggerLevel.Verbose, "Found XBabyHost");
                                            childWindow = FindWindowByName(childWindow, IntPtr.Zero, "DirectUIHWND", string.Empty);
                                            if (childWindow != IntPtr.Zero)
                                            {
                                                FileLogger.Log(FileLoggerLevel.Verbose, "Found DirectUIHWND");
                                                IntPtr sibling = FindWindowByName(childWindow, IntPtr.Zero, "CtrlNotifySink", string.Empty);
                                                // Steps through sibling CtrlNotifySink windows under
                                                // the DirectUIHWND until one contains the Detect
                                                // button. Passing the previous sibling as childAfter
                                                // makes FindWindowEx return the next one.
                                                while (sibling != IntPtr.Zero)
                                                {
                                                    IntPtr detectButton = NativeMethods.FindWindowEx(sibling, IntPtr.Zero, "Button", "Dete&ct");
                                                    if (detectButton != IntPtr.Zero)
                                                    {
                                                        FileLogger.Log(FileLoggerLevel.Verbose, "Found Detect");
                                                        //BM_CLICK
                                                        IntPtr res = NativeMethods.SendMessage(detectButton, 0x00F5u, IntPtr.Zero, IntPtr.Zero);
                                                        FileLogger.Log(FileLoggerLevel.Verbose, "Detect Result {0}", res);

                                                        Thread.Sleep(2000);
                                                        //Close the display dialog (WM_CLOSE)
                                                        res = NativeMethods.SendMessage(mainWindow, 0x0010u, IntPtr.Zero, IntPtr.Zero);

                                                        FileLogger.Log(FileLoggerLevel.Important, "Triggered Display Detection");
                                                        break;
                                                    }

                                                    // Unlike the first lookup, moving to the next
                                                    // sibling does not poll. The loop ends when
                                                    // FindWindowEx returns zero.
                                                    sibling = NativeMethods.FindWindowEx(childWindow, sibling, "CtrlNotifySink", IntPtr.Zero);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FileLogger.Log(FileLoggerLevel.Error, "DetectDisplay Error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Polls every 100 ms, for up to 10 seconds, for a matching window; IntPtr.Zero if none
        /// appears. An empty WindowName matches any title.
        /// </summary>
        private IntPtr FindWindowByName(IntPtr parent, IntPtr sibling, string ClassName, string WindowName)
        {
            // The first lookup happens only after a 100 ms sleep, so even a window that already
            // exists costs at least that delay.
            IntPtr retValue = IntPtr.Zero;
            for (int tries = 0; retValue == IntPtr.Zero && tries < 100; tries++)
            {
                Thread.Sleep(100);
                if (string.IsNullOrEmpty(WindowName))
                    retValue = NativeMethods.FindWindowEx(parent, sibling, ClassName, IntPtr.Zero);
                else
                    retValue = NativeMethods.FindWindowEx(parent, sibling, ClassName, WindowName);
            }

            return retValue;
        }

        /// <summary>
        /// Register hotkeys
        /// </summary>
        private void RegisterHotKeys()
        {
            // Unregisters first, so saving settings again replaces the earlier bindings instead of
            // adding duplicates.
            UnregisterHotKeys();

            // Only positive key codes are registered. -1 ("Not Set") and 0 are both skipped, and
            // the id passed is the HotKeyType value that WndProc switches on.
            if (_mySett.ResetDisplayKey > 0)
            {
                NativeMethods.RegisterHotKey(this, (Keys)_mySett.ResetDisplayKey, (KeyModifier)_mySett.ResetKeyModifier, (int)HotKeyType.ResetDisplay);
                keyIds.Add(HotKeyType.ResetDisplay);
            }

            if (_mySett.DetectDisplayKey > 0)
            {
                NativeMethods.RegisterHotKey(this, (Keys)_mySett.DetectDisplayKey, (KeyModifier)_mySett.DetectDisplayModifier, (int)HotKeyType.DetectDisplay);
                keyIds.Add(HotKeyType.DetectDisplay);
            }
        }

        /// <summary>
        /// Unregister hotkeys
        /// </summary>
        private void UnregisterHotKeys()
        {
            //Unregister the previously registered hotkeys
            foreach (HotKeyType id in keyIds)
                NativeMethods.UnregisterHotKey(this, (int)id);

            // Cleared so the next RegisterHotKeys call records only the keys it actually
            // registers.
            keyIds.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // SystemEvents is static and keeps a reference to this handler until it is
                // removed. Removing a new delegate for the same method and target matches the one
                // added in Form1_Load.
                SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);

                if (components != null)
                    components.Dispose();

                // Mono's NotifyIcon(IContainer) does not join the container, so components.Dispose()
                // leaves the tray icon to its finalizer, which fails once the display has gone.
                notifyIcon1.Dispose();

                // The tracker, hooks, usage counters and display watcher are each disposed only if
                // they exist, because ForcedStandby and Form1_Load create some of them
                // conditionally or late.
                if (_tracker != null)
                    _tracker.Dispose();

                if (_mouseHook != null)
                    _mouseHook.Dispose();

                if (_keyboardHook != null)
                    _keyboardHook.Dispose();

                if (_usage != null)
                    _usage.Dispose();

                if (_dps != null)
                    _dps.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void WndProc(ref Message m)
        {
            //Handle hotkeys
            base.WndProc(ref m);

            if (m.Msg == NativeMethods.WM_HOTKEY)
            {
                try
                {
                    // For WM_HOTKEY, WParam carries the id passed at registration, which is a
                    // HotKeyType value.
                    HotKeyType hotKeyType = (HotKeyType)(int)m.WParam;

                    switch (hotKeyType)
                    {
                        case HotKeyType.ResetDisplay:
                            // The work is queued to the thread pool because DetectDisplay sleeps
                            // and polls for seconds, and doing that here would block the UI
                            // thread's message loop.
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ResetDisplay));
                            break;
                        case HotKeyType.DetectDisplay:
                            ThreadPool.QueueUserWorkItem(new WaitCallback(DetectDisplay));
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Errors are only printed to the debug output. The hotkey message is already
                    // handled by the base class either way.
                    Debug.Print(e.ToString());
                }
            }
        }

        /// <summary>
        /// Primary screen bounds captured in Form1_Load, read under _objLockScreen by resolution
        /// handling.
        /// </summary>
        private Rectangle _screen;
        private Object _objLockScreen = new object();

        /// <summary>
        /// Notification sink and info object for backup state. ForcedStandby sets both when
        /// WHSAware is on and clears them when it is turned off.
        /// </summary>
        private WHSNotifications _whs = null;
        private Microsoft.HomeServer.SDK.Interop.v1.WHSInfoClass _pInfo = null;

        /// <summary>
        /// Logs the new mode, then, when HandleResolutionChanges is on, decides whether the change
        /// means the screen went off or came back. It then calls StandbyEvent with EnterStandby or
        /// Resume.
        /// </summary>
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                Resolution r = Display.GetCurrentResolution();
                FileLogger.Log(FileLoggerLevel.Normal, "Screen Size changed - Width: {0} Height: {1} Display: {2} Hz: {3} Depth: {4}",
                    Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, _dps.DisplayOn, r.Rate, r.PixelDepth);
            }
            catch (Exception er)
            {
                FileLogger.Log(FileLoggerLevel.Error, "Error getting Resolution: {0}", er.Message);
            }

            if (_mySett.HandleResolutionChanges)
            {
                lock (_objLockScreen)
                {
                    // With both Off sizes set, an exact match means off. Example: OffWidth 640 and
                    // OffHeight 480 with a new 640x480 mode closes apps. With either value 0, the
                    // startup size from _screen is the reference instead.
                    if (_mySett.OffWidth > 0 && _mySett.OffHeight > 0)
                    {
                        if (Screen.PrimaryScreen.Bounds.Width == _mySett.OffWidth && Screen.PrimaryScreen.Bounds.Height == _mySett.OffHeight)
                        {
                            if (_mySett.SetDefaultRes)
                                ThreadPool.QueueUserWorkItem(new WaitCallback(SetDefaultRes));

                            FileLogger.Log(FileLoggerLevel.Important, "Screen resolution equals \"Off\" resolution, close monitored applications");
                            StandbyEvent(this, new StandbyEventArgs(PowerStateNotification.EnterStandby));
                        }
                        else if (Screen.PrimaryScreen.Bounds.Width != _mySett.OffWidth && Screen.PrimaryScreen.Bounds.Height != _mySett.OffHeight)
                        {
                            FileLogger.Log(FileLoggerLevel.Important, "Screen resolution is not equal to \"Off\" resolution, resume monitored applications");
                            StandbyEvent(this, new StandbyEventArgs(PowerStateNotification.Resume));
                        }
                    }
                    else
                    {
                        // Both dimensions must shrink: from a 1920x1080 start, 1280x720 closes
                        // apps, 1920x720 does nothing, and returning to exactly 1920x1080 resumes
                        // them.
                        if (Screen.PrimaryScreen.Bounds.Width < _screen.Width && Screen.PrimaryScreen.Bounds.Height < _screen.Height)
                        {
                            FileLogger.Log(FileLoggerLevel.Important, "Screen resolution is smaller than startup res, close monitored applications");
                            StandbyEvent(this, new StandbyEventArgs(PowerStateNotification.EnterStandby));
                        }
                        else if (Screen.PrimaryScreen.Bounds.Width == _screen.Width && Screen.PrimaryScreen.Bounds.Height == _screen.Height)
                        {
                            FileLogger.Log(FileLoggerLevel.Important, "Screen resolution is equal to startup res, resume monitored applications");
                            StandbyEvent(this, new StandbyEventArgs(PowerStateNotification.Resume));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-column table from SafeApplications. dgvApps_CellDoubleClick and
        /// btnSave_Click both depend on DataSource being this DataTable.
        /// </summary>
        private object GetSafeAppList()
        {
            DataTable dt = new DataTable("Apps");
            dt.Columns.Add("Safe Application", typeof(string));

            if (_mySett.SafeApplications != null)
            {
                foreach (string strApp in _mySett.SafeApplications)
                {
                    DataRow row = dt.NewRow();
                    row[0] = strApp;
                    dt.Rows.Add(row);
                }
            }

            return dt;
        }

        /// <summary>
        /// Close monitored applications on standby and launch their resume applications on wake
        /// </summary>
        private void StandbyEvent(object sender, StandbyEventArgs e)
        {
            // Handles real power notifications and the display and resolution events that reuse
            // it. Resume sets the activity time, waits, fixes speakers and launches queued
            // commands. EnterStandby closes configured apps and queues their resume commands.
            FileLogger.Log(FileLoggerLevel.Verbose, "StandbyEvent: {0}", e.State);

            if (e.State == PowerStateNotification.Resume || e.State == PowerStateNotification.ResumeAutomatic)
            {
                lock (_objLock)
                {
                    // Waking counts as activity, so the idle countdown restarts from the moment of
                    // resume.
                    _lastActive = DateTime.Now;
                }

                // While the display is still off, _launchApps is left as it is, so the commands
                // run on a later Resume once the display is on.
                if (_mySett.HandleDisplayOnOff && !_dps.DisplayOn)
                {
                    FileLogger.Log(FileLoggerLevel.Verbose, "We are handling display on/off and the display is still off.  Don't resume applications.");
                }
                else
                {
                    // ResumeDelay is in milliseconds and blocks whichever thread delivered the
                    // event.
                    Thread.Sleep(_mySett.ResumeDelay);

                    if (_mySett.SetSpeakers)
                    {
                        FileLogger.Log(FileLoggerLevel.Verbose, "Set Speaker Config");
                        using (MCCommands mcc = new MCCommands())
                        {
                            Speakers wanted = (Speakers)_mySett.SpeakerCount;
                            Speakers current = mcc.GetNumberOfSpeaker();
                            FileLogger.Log(FileLoggerLevel.Verbose, "Current Speaker Count: {0}", current);
                            if (current != wanted)
                                mcc.SetNumberOfSpeaker(wanted);
                        }
                    }

                    lock (_lockLaunch)
                    {
                        if (_launchApps != null && _launchApps.Count > 0)
                        {
                            // Commands start without a shell and without a window. Their standard
                            // output is redirected and never read, and each Process object is
                            // disposed right after it starts.
                            foreach (string strCmd in _launchApps.Keys)
                            {
                                FileLogger.Log(FileLoggerLevel.Normal, "Command: {0} Arg: {1}", strCmd, _launchApps[strCmd]);

                                using (Process p = new Process())
                                {
                                    p.StartInfo.RedirectStandardOutput = true;
                                    p.StartInfo.UseShellExecute = false;
                                    p.StartInfo.CreateNoWindow = true;
                                    p.StartInfo.FileName = strCmd;
                                    p.StartInfo.Arguments = _launchApps[strCmd];
                                    // When the command is not an existing file path, the working
                                    // directory is set to this program's own folder.
                                    if (!File.Exists(strCmd))
                                        p.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                                    p.Start();
                                }
                            }

                            // Replacing the map ensures each queued command is launched only once
                            // per standby.
                            _launchApps = new Dictionary<string, string>();
                        }
                    }
                }
            }
            else if (e.State == PowerStateNotification.EnterStandby)
            {
                FileLogger.Log(FileLoggerLevel.Important, "GoStandby");

                lock (_lockLaunch)
                {
                    try
                    {
                        // Starting with an empty map drops commands left over from an earlier
                        // standby whose resume never launched them.
                        _launchApps = new Dictionary<string, string>();
                        _standbyTime = DateTime.Now;

                        if (_mySett.Applications != null)
                        {
                            foreach (string strApp in _mySett.Applications)
                            {
                                // Each entry has the form "standby exe;resume command;arguments",
                                // as written by btnSave_Click. Missing parts give a shorter array.
                                string[] appParts = strApp.Split(new char[] { ';' }, StringSplitOptions.None);
                                FileLogger.Log(FileLoggerLevel.Normal, "App: {0} Name: {1}", appParts[0], Path.GetFileNameWithoutExtension(appParts[0]));

                                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appParts[0]));
                                if (processes.Length > 0)
                                {
                                    FileLogger.Log(FileLoggerLevel.Normal, "Found app: {0}", Path.GetFileNameWithoutExtension(appParts[0]));

                                    for (int i = 0; i < processes.Length; i++)
                                    {
                                        bool closeApp = true;

                                        // For apps whose name contains "SageTV" with SleepSage on,
                                        // a power-off message is sent instead. The process is
                                        // closed only if sending that message returns false.
                                        if (_mySett.SleepSage && Path.GetFileNameWithoutExtension(appParts[0]).IndexOf("SageTV") > -1)
                                            closeApp = !SageMessageWindow.SendMessage(SageMessage.PowerOff);

                                        if (closeApp)
                                        {
                                            FileLogger.Log(FileLoggerLevel.Verbose, "Close {0} : {1}", appParts[0], processes[i].CloseMainWindow());
                                            // CloseMainWindow only asks the app to close.
                                            // MonitorProcessStop checks it later and kills it if
                                            // it is still running. StopProcessInfo copies the id
                                            // and name, so disposing the Process just below does
                                            // not affect the check.
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(MonitorProcessStop), new StopProcessInfo(processes[i]));
                                        }
                                        else
                                        {
                                            FileLogger.Log(FileLoggerLevel.Verbose, "No need to close {0}", appParts[0]);
                                        }

                                        processes[i].Dispose();

                                        // Each resume command is queued once. If several entries
                                        // or instances share a command, the first one's arguments
                                        // are kept. An empty resume command queues nothing.
                                        if (appParts.Length > 1 && appParts[1].Length > 0 && !_launchApps.ContainsKey(appParts[1]))
                                        {
                                            if (appParts.Length == 2)
                                                _launchApps[appParts[1]] = string.Empty;
                                            else
                                                _launchApps[appParts[1]] = appParts[2];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Log(FileLoggerLevel.Error, "Error: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Wait for a closed process to exit, kill it if it is still running
        /// </summary>
        private void MonitorProcessStop(object objPinfo)
        {
            // Gives a closed process about 1.5 seconds to exit: it waits 500 ms, waits another
            // second if the process is still there, and then kills it on the next pass.
            StopProcessInfo pInfo = (StopProcessInfo)objPinfo;
            bool firstGo = true;

            FileLogger.Log(FileLoggerLevel.Verbose, "MonitorProcessStop {0}", objPinfo);
            Thread.Sleep(500);

            while (true)
            {
                try
                {
                    using (Process p = Process.GetProcessById(pInfo.ID))
                    {
                        // Matching the name as well as the id keeps it from killing an unrelated
                        // process that has reused the same id.
                        if (p != null && p.ProcessName == pInfo.Name)
                        {
                            FileLogger.Log(FileLoggerLevel.Verbose, "MonitorProcessStop {0} found - firstGo {1}", objPinfo, firstGo);
                            if (firstGo)
                            {
                                firstGo = false;
                                Thread.Sleep(1000);
                            }
                            else
                            {
                                p.Kill();
                            }
                        }
                        else
                        {
                            FileLogger.Log(FileLoggerLevel.Verbose, "MonitorProcessStop {0} not found", objPinfo);
                            return;
                        }
                    }
                }
                catch (ArgumentException ae)
                {
                    // GetProcessById throws ArgumentException once the process has gone. Only a
                    // message different from the expected "not running" text is logged as an
                    // error; either way, monitoring stops.
                    if (string.Compare(ae.Message, string.Format("Process with an Id of {0} is not running.", pInfo.ID), true) != 0)
                        FileLogger.Log(FileLoggerLevel.Error, "MonitorProcessStop Error: {0}", ae.Message);
                    return;
                }
                catch (Exception ex)
                {
                    FileLogger.Log(FileLoggerLevel.Error, "MonitorProcessStop Error: {0}", ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Start or stop idle monitoring according to the settings
        /// </summary>
        private void ForcedStandby()
        {
            // Can be called repeatedly, from Form1_Load and after every save. Hooks are created
            // only when missing, so they are not stacked.
            if (_mySett.EnableStandby)
            {
                if (_mouseHook == null)
                    _mouseHook = new LowLevelHook(HookType.WH_MOUSE_LL, new HookEventHandler(HookHandler));

                if (_keyboardHook == null)
                    _keyboardHook = new LowLevelHook(HookType.WH_KEYBOARD_LL, new HookEventHandler(HookHandler));

                timerStandby.Enabled = true;

                try
                {
                    // Turning WHSAware on creates a new sink and registers it. Turning it off
                    // while registered unregisters and drops both objects.
                    if (_mySett.WHSAware)
                    {
                        _whs = new WHSNotifications();
                        _pInfo = new Microsoft.HomeServer.SDK.Interop.v1.WHSInfoClass();
                        _pInfo.RegisterForNotifications(_whs);
                    }
                    else if (_pInfo != null)
                    {
                        _pInfo.UnRegisterForNotifications();
                        _whs = null;
                        _pInfo = null;
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Log(FileLoggerLevel.Error, "Error: {0}", ex.Message);
                }
            }
            else
            {
                // Disabling stops the timer and tears down the hooks and backup registration, so
                // no sleep decision is made until EnableStandby is saved as on again.
                timerStandby.Enabled = false;

                if (_mouseHook != null)
                    _mouseHook.Dispose();

                if (_keyboardHook != null)
                    _keyboardHook.Dispose();

                _mouseHook = null;
                _keyboardHook = null;

                try
                {
                    if (_pInfo != null)
                    {
                        _pInfo.UnRegisterForNotifications();
                        _whs = null;
                        _pInfo = null;
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Log(FileLoggerLevel.Error, "Error: {0}", ex.Message);
                }
            }
        }

        private void HookHandler(object sender, EventArgs e)
        {
            lock (_objLock)
            {
                // Moves _lastActive only forward, so input does not cancel a Disable For
                // postponement set in the future. Any input also restarts the idle tick count.
                if (_lastActive < DateTime.Now)
                    _lastActive = DateTime.Now;

                _idleCount = 0;
            }
        }

        /// <summary>
        /// Turns each saved entry into a row of Standby, Resume and Args. Missing parts become
        /// empty strings, so every cell has a value for btnSave_Click to join.
        /// </summary>
        private DataTable GetAppList()
        {
            DataTable dt = new DataTable("Apps");
            dt.Columns.Add("Standby", typeof(string));
            dt.Columns.Add("Resume", typeof(string));
            dt.Columns.Add("Args", typeof(string));

            if (_mySett.Applications != null)
            {
                foreach (string strApp in _mySett.Applications)
                {
                    string[] appParts = strApp.Split(new char[] { ';' }, StringSplitOptions.None);
                    DataRow row = dt.NewRow();
                    row[0] = appParts[0];

                    if (appParts.Length > 1)
                        row[1] = appParts[1];
                    else
                        row[1] = string.Empty;

                    if (appParts.Length > 2)
                        row[2] = appParts[2];
                    else
                        row[2] = string.Empty;

                    dt.Rows.Add(row);
                }
            }

            return dt;
        }

        /// <summary>
        /// Copies every control into _mySett. Convert.ToInt32 and Enum.Parse throw on bad text,
        /// which shows a message box and skips saving and reapplying.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                _mySett.Applications = new StringCollection();
                _mySett.SafeApplications = new StringCollection();
                _mySett.EnableStandby = chkEnableStandby.Checked;
                _mySett.IdleProc = Convert.ToInt32(txtIdleProc.Text);
                _mySett.IdleMin = Convert.ToInt32(txtIdleMin.Text);
                _mySett.IdleDisk = Convert.ToInt32(txtDiskIdle.Text);
                _mySett.IdleNetwork = Convert.ToInt32(txtNicIdle.Text);
                _mySett.SleepMode = (int)Enum.Parse(typeof(System.Windows.Forms.PowerState), cbMode.Text);
                _mySett.FileLoggerLevel = (int)Enum.Parse(typeof(FileLoggerLevel), cbLogLevel.Text);
                _mySett.ForceStandby = chkForceStandby.Checked;
                _mySett.MonitorSage = chkMonitorSage.Checked;
                _mySett.SageServer = txtSageServer.Text;
                _mySett.SageUser = txtSageUser.Text;
                _mySett.SagePassword = txtSagePassword.Text;
                _mySett.IdleCount = Convert.ToInt32(txtIdleCount.Text);
                _mySett.HandleResolutionChanges = chkHandleResChange.Checked;
                _mySett.WHSAware = chkWHSAware.Checked;
                _mySett.SleepSage = chkSleepSage.Checked;
                _mySett.HandleDisplayOnOff = chkHandleDisplayOnOff.Checked;
                _mySett.OffWidth = Convert.ToInt32(txtOffWidth.Text);
                _mySett.OffHeight = Convert.ToInt32(txtOffHeight.Text);
                _mySett.ResumeDelay = Convert.ToInt32(txtResumeDelay.Text);
                _mySett.SpeakerCount = (int)Enum.Parse(typeof(Speakers), cbSpeakerConfig.Text);
                _mySett.SetSpeakers = chkSetSpeaker.Checked;
                _mySett.MonitorAudioLevel = chkMonitorAudio.Checked;

                DataTable dt = dgvApps.DataSource as DataTable;
                foreach (DataRow row in dt.Rows)
                {
                    // Rows with an empty Standby cell are dropped. The others are joined with ';'
                    // into the format that StandbyEvent and GetAppList split.
                    if (row[0] != null && !string.IsNullOrEmpty(Convert.ToString(row[0])))
                        _mySett.Applications.Add(string.Format("{0};{1};{2}", row[0], row[1], row[2]));
                }

                dt = dgvSafeApps.DataSource as DataTable;
                foreach (DataRow row in dt.Rows)
                {
                    if (row[0] != null && !string.IsNullOrEmpty(Convert.ToString(row[0])))
                        _mySett.SafeApplications.Add(row[0].ToString());
                }

                // "Not Set" is stored as -1. Any other text must be a Keys name, because
                // Enum.Parse rejects anything else.
                if (cbResetDisplay.Text == "Not Set")
                    _mySett.ResetDisplayKey = -1;
                else
                    _mySett.ResetDisplayKey = (int)Enum.Parse(typeof(Keys), cbResetDisplay.Text);
                _mySett.ResetKeyModifier = (int)modResetDisplay.ModifiedBy;

                if (cbDetectDisplay.Text == "Not Set")
                    _mySett.DetectDisplayKey = -1;
                else
                    _mySett.DetectDisplayKey = (int)Enum.Parse(typeof(Keys), cbDetectDisplay.Text);
                _mySett.DetectDisplayModifier = (int)modDetectDisplay.ModifiedBy;

                // Saves first, then reapplies monitoring and hotkeys from the saved values, then
                // hides the window back to the tray.
                _mySett.Save();
                ForcedStandby();
                RegisterHotKeys();
                WindowState = FormWindowState.Minimized;
                this.Hide();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error: {0}", ex.Message));
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only the Close Applications grid is reloaded from settings before hiding.
            dgvApps.DataSource = GetAppList();
            ShowInTaskbar = false;
            this.Hide();
            WindowState = FormWindowState.Minimized;
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // ShowInTaskbar is switched on while the dialog is visible. Cancel switches it off
            // again.
            ShowInTaskbar = true;
            base.Show();
            WindowState = FormWindowState.Normal;
        }

        private void dgvApps_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;

            // Header cells report a negative row or column index and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                DataTable dt = dgv.DataSource as DataTable;
                DataRow row;

                // A row index equal to the row count is the grid's blank new-row line, so a
                // DataRow is created for it instead of being indexed.
                if (dt.Rows.Count == e.RowIndex)
                {
                    row = dt.NewRow();
                    row[e.ColumnIndex] = openFileDialog1.FileName;
                    // Fills a neighbouring cell so the new row has a value there. Column 0 clears
                    // column 1, column 1 clears column 0, and column 2 clears column 1. The
                    // single-column safe-app table skips this.
                    if (dt.Columns.Count > 1)
                        row[Math.Abs(e.ColumnIndex - 1)] = string.Empty;
                    dt.Rows.Add(row);
                }
                else
                {
                    row = dt.Rows[e.RowIndex];
                    row[e.ColumnIndex] = openFileDialog1.FileName;
                }
            }
        }

        /// <summary>
        /// Runs every 10 seconds while EnableStandby is on. It holds _objLock for the whole check,
        /// including the server queries in IsIdle.
        /// </summary>
        private void timerStandby_Tick(object sender, EventArgs e)
        {
            lock (_objLock)
            {
                FileLogger.Log(FileLoggerLevel.Verbose, "timerStandby_Tick LastActive: {0}", _lastActive);

                // All four must hold. Example: with IdleMin 20 and the last input at 10:00,
                // nothing happens before 10:20. The 10-second gap after _standbyTime keeps the
                // check from firing again right after waking.
                if (_lastActive.AddMinutes(_mySett.IdleMin) < DateTime.Now && IsIdle && IsAudioIdle && _standbyTime.AddSeconds(10) < DateTime.Now)
                {
                    FileLogger.Log(FileLoggerLevel.Verbose, "Machine is idle, Count: {0}", _idleCount);

                    // An in-progress backup returns early without changing _idleCount.
                    if (_mySett.WHSAware && _whs != null)
                    {
                        if ((int)_whs.BackupState == WHSBackupInProgress)
                        {
                            FileLogger.Log(FileLoggerLevel.Verbose, "WHS Backup in progress, don't force standby");
                            return;
                        }
                    }

                    if (!IsSafeAppRunning)
                    {
                        // The count must exceed IdleCount. With IdleCount 3, qualifying ticks
                        // raise it through 0, 1, 2 and 3 to 4, and the fifth qualifying tick
                        // (about 40 seconds of idleness at the 10-second interval) requests sleep.
                        if (_idleCount > _mySett.IdleCount)
                        {
                            _idleCount = 0;
                            FileLogger.Log(FileLoggerLevel.Important, "Forcing Standby");
                            // SleepMode holds a PowerState value. The second argument,
                            // ForceStandby, is the force flag, and wake events are not disabled.
                            bool result = Application.SetSuspendState((System.Windows.Forms.PowerState)_mySett.SleepMode, _mySett.ForceStandby, false);
                            FileLogger.Log(FileLoggerLevel.Normal, "Forcing Standby Result: {0}", result);
                            _standbyTime = DateTime.Now;
                        }
                        else
                            _idleCount++;
                    }
                }
            }
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            // IsSageIdle is only called, with its server queries on the UI thread, when
            // MonitorSage is on. The readings are taken fresh for display and do not affect
            // _idleCount.
            if (_mySett.MonitorSage)
                txtIdleResults.Text = string.Format("CPU: {0} Disk: {1} Network: {2} Safe App: {3} Sage Idle: {4}", _usage.CPU, _usage.Disk, _usage.Network, IsSafeAppRunning, IsSageIdle);
            else
                txtIdleResults.Text = string.Format("CPU: {0} Disk: {1} Network: {2} Safe App: {3}", _usage.CPU, _usage.Disk, _usage.Network, IsSafeAppRunning);
        }

        private void minToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                // Tag holds minutes. For example, 30 Min sets _lastActive 30 minutes ahead, so
                // with IdleMin 20 sleep is not considered for 50 minutes. Reset and the parent
                // item use 0, which restarts the countdown from now.
                if (item != null)
                    _lastActive = DateTime.Now.AddMinutes(Convert.ToInt32(item.Tag));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting delay");
                FileLogger.Log(FileLoggerLevel.Error, "Error setting delay: {0}", ex.Message);
            }
        }

        private void sleepToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.SetSuspendState((System.Windows.Forms.PowerState)_mySett.SleepMode, _mySett.ForceStandby, false);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Applies the saved speaker count immediately, using the same compare-then-set steps
            // as the resume path.
            using (MCCommands mcc = new MCCommands())
            {
                Speakers wanted = (Speakers)_mySett.SpeakerCount;
                Speakers current = mcc.GetNumberOfSpeaker();
                FileLogger.Log(FileLoggerLevel.Verbose, "Current Speaker Count: {0}", current);
                if (current != wanted)
                    mcc.SetNumberOfSpeaker(wanted);
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Releases the global hotkeys while the window handle still exists, before the form
            // closes.
            UnregisterHotKeys();
        }

        private DisplayPowerState _dps = null;
        private MMDevice _audioDevice = null;

        private bool IsAudioIdle
        {
            get
            {
                // Requires a peak of exactly zero, so any sound at all on the default playback
                // device keeps the machine awake.
                if (_mySett.MonitorAudioLevel)
                {
                    float fAudioLevel = _audioDevice.AudioMeterInformation.MasterPeakValue;

                    FileLogger.Log(FileLoggerLevel.Verbose, "IsAudioIdle Level: {0}", fAudioLevel);
                    return (fAudioLevel == 0);
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Carries a process's id and name into MonitorProcessStop, so the check there does not
        /// depend on the original Process object.
        /// </summary>
        private class StopProcessInfo
        {
            private int _id;
            private string _name;

            public int ID
            {
                get { return _id; }
                set { _id = value; }
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public StopProcessInfo(int id, string name)
            {
                ID = id;
                Name = name;
            }

            /// <summary>
            /// Copies Id and ProcessName at construction, while the Process is still undisposed.
            /// </summary>
            public StopProcessInfo(Process p)
            {
                ID = p.Id;
                Name = p.ProcessName;
            }

            public override string ToString()
            {
                return string.Format("PID: {0} Name: {1}", ID, Name);
            }
        }

        /// <summary>
        /// The values are the ids passed to RegisterHotKey and read back from WParam in WndProc.
        /// Only ResetDisplay and DetectDisplay are registered and handled here.
        /// </summary>
        private enum HotKeyType : int
        {
            Close = 0,
            ResetDisplay = 1,
            LaunchIsoBrowser = 2,
            DetectDisplay = 3,
            Red = 4,
            Green = 5,
            Yellow = 6,
            Blue = 7,
        }
    }
}
