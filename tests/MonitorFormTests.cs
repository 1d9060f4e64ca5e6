/*
 * UI tests of the monitor form, each run against a new form that OpenForm shows under a Windows
 * Forms synchronization context. Under that context, roster changes written to contacts.txt come
 * back as client events on the test thread while WaitFor pumps messages. Private controls, fields
 * and handlers are reached by reflection through Get and Call, so their names here must match the
 * form's. Dispose closes the form and disposes its service. The tests cover the list built at
 * start, the event, timer and none update modes, session lock and unlock, adding and removing
 * users, recording and export, the Run key and the tray.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using CalveNex.Tools.OfficeCommunicatorMonitor.Model;
using Microsoft.Win32;
using Xunit;
using static CalveNex.Tools.OfficeCommunicatorMonitor.Tests.Helpers;

namespace CalveNex.Tools.OfficeCommunicatorMonitor.Tests
{
    public class MonitorFormTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test starts from a fresh form
        /// and a freshly written roster.
        /// </summary>
        private readonly frmOfficeCommunicatorMonitor _form = OpenForm();

        /// <summary>
        /// Disposing the service unhooks it from the stand-in, which would otherwise go on
        /// answering later tests' roster changes.
        /// </summary>
        public void Dispose()
        {
            Close(_form);
        }

        /// <summary>
        /// The IsDisposed check skips forms that are already gone, such as after the tray test's
        /// Exit; the service is disposed either way.
        /// </summary>
        private static void Close(frmOfficeCommunicatorMonitor form)
        {
            if (!form.IsDisposed)
                form.Close();
            Get<CommunicatorService>(form, "_CommunicatorService").Dispose();
        }

        private T Control<T>(string name)
        {
            return Get<T>(_form, name);
        }

        private CommunicatorService Service
        {
            get { return Control<CommunicatorService>("_CommunicatorService"); }
        }

        private ListViewItem[] Rows
        {
            get { return Control<ListView>("lvwMonitor").Items.Cast<ListViewItem>().ToArray(); }
        }

        private ContactDetail Row(string signinName)
        {
            // Each row carries its ContactDetail in Tag; First throws if no row has the sign-in
            // name.
            return Rows.Select(r => (ContactDetail)r.Tag).First(c => c.SigninName == signinName);
        }

        private const int WM_SESSION_LOCK = 7;
        private const int WM_SESSION_UNLOCK = 8;

        private void SendSessionChange(int code)
        {
            // The message goes straight to the form's WndProc through reflection, with the lock or
            // unlock code in wParam, so no real session change is needed.
            Call(_form, "WndProc", Message.Create(_form.Handle, 0x2B1, (IntPtr)code, IntPtr.Zero));
        }

        [Fact]
        public void Start_ListsUserAndKnownContacts_WithMyStatus()
        {
            // The UNKNOWN contact is left out at start, which gives four rows with the user first.
            Assert.Equal(new[] { "Morgan Example", "Alice Smith", "Bob Jones", "White, Carol" }, Rows.Select(r => r.Text));
            Assert.Equal(new[] { "ONLINE", "ONLINE", "AWAY", "BUSY" }, Rows.Select(r => r.SubItems[1].Text));
            // The colours follow status: ONLINE light green, AWAY light salmon, BUSY light pink.
            Assert.Equal(new[] { Color.LightGreen, Color.LightGreen, Color.LightSalmon, Color.LightPink }, Rows.Select(r => r.BackColor));
            Assert.Equal(Product + " - ONLINE", _form.Text);
            Assert.Equal("ONLINE", Control<ComboBox>("cbxStatus").Text);
            Assert.Equal("Version: 1.0.0", Control<Label>("lblVersion").Text);
        }

        [Fact]
        public void Update_AppliesChosenStatusNow()
        {
            Control<ComboBox>("cbxStatus").Text = "BUSY";
            // Update applies the chosen status at once, both to the user's roster line and to the
            // window title.
            Control<Button>("btnUpdate").PerformClick();

            Assert.Equal("BUSY", RosterStatus("me@contoso.com"));
            Assert.Equal(Product + " - BUSY", _form.Text);
        }

        [Fact]
        public void EventMode_ReappliesStatus_OnlyWhenIdleOrAwayWhileChecked()
        {
            // In event mode with the idle-or-away box checked, a change to BUSY made elsewhere is
            // kept.
            SetRosterStatus("me@contoso.com", "BUSY");
            Assert.True(WaitFor(() => Service.Status == CommunicatorStatus.BUSY));
            Assert.Equal("BUSY", RosterStatus("me@contoso.com"));

            SetRosterStatus("me@contoso.com", "AWAY");
            // AWAY is overwritten with the chosen status, which is ONLINE from start.
            Assert.True(WaitFor(() => RosterStatus("me@contoso.com") == "ONLINE"));

            // With the box cleared, any change is overwritten, so BUSY too returns to ONLINE.
            Control<CheckBox>("cbxWhenIdleOrAway").Checked = false;
            SetRosterStatus("me@contoso.com", "BUSY");
            Assert.True(WaitFor(() => RosterStatus("me@contoso.com") == "ONLINE"));

            // A connection state is taken, not written back to the client, which refuses it.
            SetRosterStatus("me@contoso.com", "LOCAL_CONNECTING_TO_SERVER");
            Assert.True(WaitFor(() => RosterStatus("me@contoso.com") == "ONLINE"));
        }

        [Fact]
        public void TimerMode_StartAppliesEachTick_StopEventOrNoneStops()
        {
            var timer = Control<Timer>("tmrStatusUpdate");
            var startStop = Control<Button>("btnStartStopTimer");
            Control<RadioButton>("rbtnTimer").Checked = true;
            Control<ComboBox>("cbxMinutes").Text = "5";
            Control<ComboBox>("cbxStatus").Text = "BUSY";

            startStop.PerformClick();
            Assert.True(timer.Enabled);
            // Start turns the chosen minutes into milliseconds: 5 gives 5 × 60 × 1000 = 300000.
            Assert.Equal(5 * 60 * 1000, timer.Interval);
            Assert.Equal("&Stop", startStop.Text);

            // The tick handler is called directly instead of waiting five minutes; with the box
            // checked and the user ONLINE, BUSY is not applied.
            Call(_form, "tmrStatusUpdate_Tick", timer, EventArgs.Empty);
            Assert.Equal("ONLINE", RosterStatus("me@contoso.com"));
            Control<CheckBox>("cbxWhenIdleOrAway").Checked = false;
            // With the box cleared, the same tick applies BUSY whatever the current status is.
            Call(_form, "tmrStatusUpdate_Tick", timer, EventArgs.Empty);
            Assert.Equal("BUSY", RosterStatus("me@contoso.com"));

            // Stop, a switch to event mode, or a switch to none each leave the timer off, and the
            // button reads Start again.
            startStop.PerformClick();
            Assert.False(timer.Enabled);
            startStop.PerformClick();
            Control<RadioButton>("rbtnEvent").Checked = true;
            Assert.False(timer.Enabled);
            Control<RadioButton>("rbtnTimer").Checked = true;
            startStop.PerformClick();
            Control<RadioButton>("rbtnNone").Checked = true;
            Assert.False(timer.Enabled);
            Assert.Equal("&Start", startStop.Text);
        }

        [Fact]
        public void NoneMode_AppliesNothing_AndDisablesTimerAndIdleOption()
        {
            // None mode disables the interval, the Start button and the idle option together.
            Control<RadioButton>("rbtnNone").Checked = true;
            Assert.False(Control<ComboBox>("cbxMinutes").Enabled);
            Assert.False(Control<Button>("btnStartStopTimer").Enabled);
            Assert.False(Control<CheckBox>("cbxWhenIdleOrAway").Enabled);

            // Neither an outside change to AWAY nor a lock and unlock makes None mode write
            // anything.
            SetRosterStatus("me@contoso.com", "AWAY");
            Assert.True(WaitFor(() => Service.Status == CommunicatorStatus.AWAY));
            SendSessionChange(WM_SESSION_LOCK);
            SendSessionChange(WM_SESSION_UNLOCK);
            Assert.Equal("AWAY", RosterStatus("me@contoso.com"));
        }

        [Fact]
        public void SessionLockAndUnlock_ApplyChosenStatus()
        {
            Control<ComboBox>("cbxStatus").Text = "BUSY";
            // Lock and unlock each apply whatever status is chosen at that moment, not the status
            // chosen at the previous event.
            SendSessionChange(WM_SESSION_LOCK);
            Assert.Equal("BUSY", RosterStatus("me@contoso.com"));

            Control<ComboBox>("cbxStatus").Text = "ONLINE";
            SendSessionChange(WM_SESSION_UNLOCK);
            Assert.Equal("ONLINE", RosterStatus("me@contoso.com"));
        }

        /// <summary>
        /// Types the text into the Find Contact dialog that the Add User menu item opens, and
        /// presses OK; a "Contact not found" box is closed and the dialog cancelled. Returns
        /// whether that box came.
        /// </summary>
        private bool AddUser(string text)
        {
            bool notFound = false;
            // The timer must be armed before the menu click, since the dialog's modal loop blocks
            // the click until it closes; the tick then runs inside that loop.
            WhenShown(f => f is frmFindContact, dialog =>
            {
                Get<TextBox>(dialog, "txtContact").Text = text;
                // A second timer, armed only around OK, catches the not-found box inside its own
                // modal loop; disposing it afterwards stops it when no box came.
                using (WhenShown(f => f.Text == Product + " - Find Contact", box => { notFound = true; box.Close(); }))
                    Get<Button>(dialog, "btnOK").PerformClick();

                // The dialog stays open after a not-found box, so Cancel is pressed to end its
                // modal loop and let the menu click return.
                if (notFound && dialog.Visible)
                    Get<Button>(dialog, "btnCancel").PerformClick();
            });

            Control<ToolStripMenuItem>("addUserToolStripMenuItem").PerformClick();
            // This is read only after the menu click returns, by which time the dialog has closed.
            return notFound;
        }

        [Fact]
        public void AddUser_FindsContactByEmail_RefusesUnknownName()
        {
            // Removing the third row frees that contact, so adding it back shows up as a new last
            // row.
            Rows[2].Selected = true;
            Control<ToolStripMenuItem>("removeUserToolStripMenuItem").PerformClick();

            // Found by e-mail address, the contact is appended with its current status.
            Assert.False(AddUser("robert.jones@contoso.com"));
            Assert.Equal("Bob Jones", Rows.Last().Text);
            Assert.Equal("AWAY", Rows.Last().SubItems[1].Text);

            // An unknown name brings the box and adds nothing: four rows at start, minus one
            // removed, plus one added, leaves four.
            Assert.True(AddUser("nobody"));
            Assert.Equal(4, Rows.Length);
        }

        [Fact]
        public void RemoveUser_RemovesSelectedRow()
        {
            Rows[2].Selected = true;
            Control<ToolStripMenuItem>("removeUserToolStripMenuItem").PerformClick();

            Assert.Equal(new[] { "Morgan Example", "Alice Smith", "White, Carol" }, Rows.Select(r => r.Text));
        }

        [Fact]
        public void Reset_RebuildsListFromClient()
        {
            // Recorded time on one row and a removed row must both be undone by Reset.
            Row("alice@contoso.com").Online = TimeSpan.FromHours(1);
            Rows[2].Selected = true;
            Control<ToolStripMenuItem>("removeUserToolStripMenuItem").PerformClick();

            Control<Button>("btnReset").PerformClick();

            Assert.Equal(4, Rows.Length);
            // The rebuilt rows are new, so the recorded time goes back to zero.
            Assert.Equal(TimeSpan.Zero, Row("alice@contoso.com").Online);
        }

        [Fact]
        public void Recording_CreditsElapsedTimeToStatusHeld_AndLocksList()
        {
            // A change before recording still reaches the row, so the time goes to the new status.
            SetRosterStatus("bob@contoso.com", "IDLE");
            // The row must show IDLE before recording starts, so that the first credit goes to
            // IDLE.
            Assert.True(WaitFor(() => Rows[2].SubItems[1].Text == "IDLE"));
            Row("bob@contoso.com").Idle = TimeSpan.FromHours(5);
            var record = Control<Button>("btnRecord");
            record.PerformClick();
            // Starting a recording zeroes the times already recorded.
            Assert.Equal(TimeSpan.Zero, Row("bob@contoso.com").Idle);
            // While recording, the monitor timer ticks once a minute.
            Assert.Equal(60 * 1000, Control<Timer>("tmrMonitor").Interval);
            // Reset, Export and Add User are all disabled while recording.
            Assert.False(Control<Button>("btnReset").Enabled || Control<Button>("btnExport").Enabled || Control<ToolStripMenuItem>("addUserToolStripMenuItem").Enabled);

            ContactDetail bob = Row("bob@contoso.com");
            // With LastUpdated an hour back, the next change credits about an hour to IDLE, the
            // status held until then, and nothing to BUSY, the new status.
            bob.LastUpdated = DateTime.Now.AddHours(-1);
            SetRosterStatus("bob@contoso.com", "BUSY");
            Assert.True(WaitFor(() => Rows[2].SubItems[1].Text == "BUSY"));
            bob = Row("bob@contoso.com");
            // The upper bound allows for the time the wait itself takes.
            Assert.InRange(bob.Idle, TimeSpan.FromHours(1), TimeSpan.FromHours(1.01));
            Assert.Equal(TimeSpan.Zero, bob.Busy);
            // The idle column shows days:hours:minutes:seconds, so one hour starts with 00:01:00:.
            Assert.StartsWith("00:01:00:", Rows[2].SubItems[4].Text);

            Row("alice@contoso.com").LastUpdated = DateTime.Now.AddHours(-2);
            // A tick credits each row with the time since its LastUpdated, in its current status;
            // two hours back gives about two hours online.
            Call(_form, "tmrMonitor_Tick", null, EventArgs.Empty);
            Assert.InRange(Row("alice@contoso.com").Online, TimeSpan.FromHours(2), TimeSpan.FromHours(2.01));

            // Stopping turns the monitor timer off and enables Export again.
            record.PerformClick();
            Assert.False(Control<Timer>("tmrMonitor").Enabled);
            Assert.True(Control<Button>("btnExport").Enabled);
            Assert.Equal("Start &Recording", record.Text);

            // After Stop, a change moves the row but credits no more time.
            TimeSpan busy = Row("bob@contoso.com").Busy;
            // LastUpdated is set an hour back so that any credit would be visible.
            Row("bob@contoso.com").LastUpdated = DateTime.Now.AddHours(-1);
            SetRosterStatus("bob@contoso.com", "AWAY");
            Assert.True(WaitFor(() => Rows[2].SubItems[1].Text == "AWAY"));
            Assert.Equal(busy, Row("bob@contoso.com").Busy);
        }

        [Fact]
        public void Export_WritesHeaderAndOneLinePerRow()
        {
            // A unique temp file keeps runs from reading each other's output.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            Row("bob@contoso.com").Away = new TimeSpan(1, 2, 3, 4);
            // The save dialog is filled from inside its modal loop: the empty combo box is taken
            // as the file name box, and Save is pressed.
            WhenShown(f => f.Text == "Export Recording", f =>
            {
                f.Controls.OfType<ComboBox>().First(c => c.Text == "").Text = file;
                f.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });

            Control<Button>("btnExport").PerformClick();

            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            // The first line gives the recording's start, and the second the column names.
            Assert.StartsWith(Product + " - Recording Started ", lines[0]);
            Assert.Equal("Signin Name,Friendly Name,Online,Offline,Idle,Away,Busy,Be Right Back,Do Not Disturb", lines[1]);
            // Six lines: the title, the column names and the four rows.
            Assert.Equal(6, lines.Length);
            // Each time is days:hours:minutes:seconds in two digits, so 1 day 2 hours 3 minutes 4
            // seconds gives 01:02:03:04.
            Assert.Equal("bob@contoso.com,Bob Jones,00:00:00:00,00:00:00:00,00:00:00:00,01:02:03:04,00:00:00:00,00:00:00:00,00:00:00:00", lines[4]);
            // The comma in a display name becomes a space, leaving two spaces, so the name does
            // not split the CSV columns.
            Assert.StartsWith("carol@contoso.com,White  Carol,", lines[5]);
        }

        [Fact]
        public void RunAtStartUp_WritesAndRemovesQuotedPath()
        {
            // Checking the box writes the product's value under the current user's Run key.
            Control<CheckBox>("cbxRunUIAtStartUp").Checked = true;
            string path;
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
                path = (string)run.GetValue(Product);
            // The stored value is the executable's path wrapped in double quotes.
            Assert.Matches("^\"/.+\\.exe\"$", path);

            // A second form reads the value back and starts with the box checked.
            var form = OpenForm();
            Assert.True(Get<CheckBox>(form, "cbxRunUIAtStartUp").Checked);
            Get<CheckBox>(form, "cbxRunUIAtStartUp").Checked = false;
            // Clearing the box removes the value, and the second form is then closed through the
            // same helper.
            Close(form);
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
                Assert.Null(run.GetValue(Product));
        }

        [Fact]
        public void Prerequisites_OpensConfiguredAddress_DonateWithoutUrlDoesNothing()
        {
            // Opening the configured address may fail with Win32Exception where nothing can open
            // it; any other exception fails the test.
            Exception shell = Record.Exception(() => Control<Button>("btnPrerequisites").PerformClick());
            Assert.True(shell == null || shell is Win32Exception, shell == null ? null : shell.ToString());
            // The "sdk" app setting must be an absolute http or https address.
            Assert.Matches("^https?://", new Uri(ConfigurationManager.AppSettings["sdk"]).AbsoluteUri);

            // With no donation address set, the click must not throw.
            Control<Button>("btnDonation").PerformClick();
        }

        [Fact]
        public void Tray_HiddenShowsIcon_ShowRestores_ExitCloses()
        {
            var tray = Control<NotifyIcon>("nicnSystemTray");
            // Minimising needs a window manager, which Xvfb lacks: hide the window as the Resize
            // handler does on minimise.
            _form.Visible = false;
            // Hiding the form is what shows the tray icon.
            Assert.True(tray.Visible);

            // Show restores the window and hides the icon again.
            Control<ToolStripMenuItem>("showOfficeCommunicatorStatusUpdaterToolStripMenuItem").PerformClick();
            Assert.True(_form.Visible);
            Assert.False(tray.Visible);

            // The service is taken before Exit, since the form is disposed afterwards.
            CommunicatorService service = Service;
            Control<ToolStripMenuItem>("exitToolStripMenuItem").PerformClick();
            Assert.True(_form.IsDisposed);
            // Get reads each event's backing field, so null means every handler was removed when
            // the form closed.
            Assert.Null(Get<EventHandler>(service, "StatusChanged"));
            Assert.Null(Get<CommunicatorService.ContactStatusChangedEventHandler>(service, "ContactStatusChanged"));
        }

        [Fact]
        public void UpdateRecordedTime_CreditsOnlyTheStatusHeld()
        {
            var credited = new Dictionary<CommunicatorStatus, Func<ContactDetail, TimeSpan>>
            {
                { CommunicatorStatus.ONLINE, c => c.Online }, { CommunicatorStatus.OFFLINE, c => c.Offline },
                { CommunicatorStatus.IDLE, c => c.Idle }, { CommunicatorStatus.AWAY, c => c.Away },
                { CommunicatorStatus.BUSY, c => c.Busy }, { CommunicatorStatus.BE_RIGHT_BACK, c => c.BeRightBack },
                { CommunicatorStatus.DO_NOT_DISTURB, c => c.DoNotDisturb },
            };

            // Every status value is tried, so statuses outside the map, such as UNKNOWN, must
            // credit nothing.
            foreach (CommunicatorStatus status in Enum.GetValues(typeof(CommunicatorStatus)))
            {
                var contact = Detail(null);
                contact.Status = status;
                Call(_form, "UpdateRecordedTime", contact, TimeSpan.FromMinutes(1));
                // Summing all seven times catches a credit that went to the wrong status as well
                // as a missing one.
                TimeSpan total = credited.Values.Aggregate(TimeSpan.Zero, (sum, time) => sum + time(contact));

                Assert.Equal(credited.ContainsKey(status) ? TimeSpan.FromMinutes(1) : TimeSpan.Zero, total);
                if (credited.ContainsKey(status))
                    Assert.Equal(TimeSpan.FromMinutes(1), credited[status](contact));
            }
        }

        [Fact]
        public void DisplayMessage_CutsLabelAt110Characters()
        {
            string message = new string('x', 150);
            // The 150-character message is well past the 110-character limit of the label.
            Call(_form, "DisplayMessage", message);

            // The label ends with "] - ", then the first 110 characters and "...", while the
            // tooltip keeps the whole message.
            Assert.EndsWith("] - " + new string('x', 110) + "...", Control<Label>("lblStatus").Text);
            Assert.Equal(message, Control<ToolTip>("toolTip").GetToolTip(Control<Label>("lblStatus")));
        }
    }
}
