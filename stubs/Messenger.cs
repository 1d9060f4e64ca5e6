// Stand-in for the Office Communicator client's Messenger object, which these machines lack. It
// holds only the members CommunicatorService calls. Its roster is contacts.txt beside the program,
// one contact a line: sign-in name|e-mail address|display name|status|group, the status a MISTATUS
// name without its prefix. The first line is the signed-in user, the others are MyContacts.
// Setting MyStatus writes the first line's status, and refuses UNKNOWN and the LOCAL_ connection
// states as the client does; about once a second the file is read again and every status changed
// there is raised as the client's event, on the thread that created it. As from the client, a
// handler's failure goes no further.
namespace CommunicatorAPI
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    public class Messenger : IMessengerContactResolution
    {
        private const string _SERVICE = "SIP";
        private const string _PREFIX = "MISTATUS_";
        private readonly string _file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "contacts.txt");
        private readonly List<Contact> _roster = new List<Contact>();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly Timer _timer;
        private string _text;

        public event DMessengerEvents_OnMyStatusChangeEventHandler OnMyStatusChange;

        public event DMessengerEvents_OnContactStatusChangeEventHandler OnContactStatusChange;

        public Messenger()
        {
            _text = File.ReadAllText(_file);

            foreach (string[] fields in Parse(_text))
            {
                MISTATUS status;
                TryParseStatus(fields[3], out status);
                _roster.Add(new Contact(fields[0], fields[1], fields[2], status, fields[4]));
            }

            _timer = new Timer(state =>
            {
                if (_context != null)
                    _context.Post(s => CheckFile(), null);
                else
                    CheckFile();
            }, null, 1000, 1000);
        }

        public string MySigninName { get { return _roster[0].SigninName; } }

        public string MyServiceId { get { return _SERVICE; } }

        public MISTATUS MyStatus
        {
            get { return _roster[0].Status; }
            set
            {
                if (value == MISTATUS.MISTATUS_UNKNOWN || value >= MISTATUS.MISTATUS_LOCAL_FINDING_SERVER)
                    throw new ArgumentException("The status cannot be set.", "value");

                _roster[0].Status = value;
                string[] lines = File.ReadAllLines(_file);
                string[] fields = lines[0].Split('|');
                fields[3] = value.ToString().Substring(_PREFIX.Length);
                lines[0] = string.Join("|", fields);
                _text = string.Concat(lines.Select(l => l + Environment.NewLine));
                File.WriteAllText(_file, _text);
            }
        }

        public List<IMessengerContact> MyContacts
        {
            get { return _roster.Skip(1).Cast<IMessengerContact>().ToList(); }
        }

        public List<IMessengerGroup> MyGroups
        {
            get { return _roster.Skip(1).GroupBy(c => c.Group).Select(g => (IMessengerGroup)new Group(g.Key, g)).ToList(); }
        }

        /// <summary>
        /// A name that is not on the roster gives a contact that echoes it, with UNKNOWN status.
        /// </summary>
        public object GetContact(string signinName, string serviceId)
        {
            return Find(c => c.SigninName, signinName) ?? new Contact(signinName, null, signinName, MISTATUS.MISTATUS_UNKNOWN, null);
        }

        public string ResolveContact(ADDRESS_TYPE AddressType, CONTACT_RESOLUTION_TYPE ResolutionType, string bstrAddress)
        {
            Contact contact = null;

            if (AddressType == ADDRESS_TYPE.ADDRESS_TYPE_SMTP)
                contact = Find(c => c.Email, bstrAddress);
            else if (AddressType == ADDRESS_TYPE.ADDRESS_TYPE_DISPLAY_NAME)
                contact = Find(c => c.FriendlyName, bstrAddress);

            return contact == null ? null : contact.SigninName;
        }

        private Contact Find(Func<Contact, string> field, string value)
        {
            return _roster.FirstOrDefault(c => string.Equals(field(c), value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The contact takes its new status before the event, as the client's handlers read it
        /// from the contact. A file caught half written is read again on the next round.
        /// </summary>
        private void CheckFile()
        {
            string text;

            try
            { text = File.ReadAllText(_file); }
            catch (IOException) { return; }

            if (text == _text)
                return;

            _text = text;

            foreach (string[] fields in Parse(text))
            {
                Contact contact = Find(c => c.SigninName, fields[0]);
                MISTATUS status;

                if (contact == null || !TryParseStatus(fields[3], out status) || status == contact.Status)
                    continue;

                contact.Status = status;

                try
                {
                    if (contact == _roster[0])
                    {
                        if (OnMyStatusChange != null)
                            OnMyStatusChange(0, status);
                    }
                    else if (OnContactStatusChange != null)
                        OnContactStatusChange(contact, status);
                }
                catch (Exception) { }
            }
        }

        private static IEnumerable<string[]> Parse(string text)
        {
            return text.Split('\n').Select(l => l.Trim().Split('|')).Where(f => f.Length >= 5);
        }

        private static bool TryParseStatus(string text, out MISTATUS status)
        {
            return Enum.TryParse(_PREFIX + text.Trim(), true, out status);
        }

        internal class Contact : IMessengerContact
        {
            public Contact(string signinName, string email, string friendlyName, MISTATUS status, string group)
            {
                SigninName = signinName;
                Email = email;
                FriendlyName = friendlyName;
                Status = status;
                Group = group;
            }

            public string FriendlyName { get; private set; }
            public MISTATUS Status { get; set; }
            public string SigninName { get; private set; }
            public string ServiceName { get { return _SERVICE; } }
            public string ServiceId { get { return _SERVICE; } }
            public string Email { get; private set; }
            public string Group { get; private set; }
        }

        internal class Group : IMessengerGroup
        {
            public Group(string name, IEnumerable<Contact> contacts)
            {
                Name = name;
                Contacts = contacts.Cast<IMessengerContact>().ToList();
            }

            public object Contacts { get; private set; }
            public string Name { get; set; }
        }
    }
}
