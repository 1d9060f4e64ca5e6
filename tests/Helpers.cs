using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CalveNex.Tools.OfficeCommunicatorMonitor.Model;
using Microsoft.Win32;

namespace CalveNex.Tools.OfficeCommunicatorMonitor.Tests
{
    /// <summary>
    /// The stand-in's roster, the form as Program.Main makes it, and its private parts.
    /// </summary>
    static class Helpers
    {
        public const string Product = "Office Communicator Monitor";

        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public const string Roster =
            "me@contoso.com|me@contoso.com|Morgan Example|ONLINE|\n" +
            "alice@contoso.com|alice@contoso.com|Alice Smith|ONLINE|Team\n" +
            "bob@contoso.com|robert.jones@contoso.com|Bob Jones|AWAY|Team\n" +
            "carol@contoso.com|carol.white@contoso.com|White, Carol|BUSY|Friends\n" +
            "frank@contoso.com|frank.black@contoso.com|Frank Black|UNKNOWN|Friends\n";

        private const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        private static string RosterFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "contacts.txt"); }
        }

        public static void WriteRoster(string roster = Roster)
        {
            File.WriteAllText(RosterFile, roster);
        }

        public static string RosterStatus(string signinName)
        {
            return File.ReadAllLines(RosterFile).Select(l => l.Split('|')).First(f => f[0] == signinName)[3];
        }

        /// <summary>
        /// Changes a status in contacts.txt, as the client would; the stand-in raises its event
        /// within a second, while the test pumps messages.
        /// </summary>
        public static void SetRosterStatus(string signinName, string status)
        {
            string[] lines = File.ReadAllLines(RosterFile)
                .Select(l => l.StartsWith(signinName + "|") ? string.Join("|", l.Split('|').Select((f, i) => i == 3 ? status : f)) : l)
                .ToArray();
            File.WriteAllLines(RosterFile, lines);
        }

        /// <summary>
        /// Shows the form on a thread with the Windows Forms context that Application.Run sets, so
        /// the stand-in raises its events here. The Run key exists first, so no warning box opens.
        /// </summary>
        public static frmOfficeCommunicatorMonitor OpenForm()
        {
            Registry.CurrentUser.CreateSubKey(RunKey).Close();
            WriteRoster();
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new frmOfficeCommunicatorMonitor();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Members).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethods(Members).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
        }

        /// <summary>
        /// A ContactDetail of a client contact (or null), through reflection: the contact's
        /// interop type cannot be named outside the program's assembly.
        /// </summary>
        public static ContactDetail Detail(object contact)
        {
            return (ContactDetail)Activator.CreateInstance(typeof(ContactDetail), new[] { contact });
        }

        public static bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);

            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            return condition();
        }

        /// <summary>
        /// Acts on the first open form that matches, from a timer that ticks inside the modal loop
        /// of the dialog about to be shown.
        /// </summary>
        public static System.Windows.Forms.Timer WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));

                if (form != null)
                {
                    timer.Dispose();
                    act(form);
                }
            };
            timer.Start();
            return timer;
        }
    }
}
