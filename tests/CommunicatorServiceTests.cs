/*
 * xUnit tests of CommunicatorService, driven by the contacts.txt roster that the client's
 * Messenger reads. Each test writes the roster before it builds the service, and the class's
 * Dispose disposes that service so it stops reacting to later tests' roster changes. The tests
 * check what the service reports from the roster, and that setting Status writes through and is
 * raised once per real change. They also check how ContactDetail treats a null contact, and the
 * order in which ResolveContact tries sign-in name, e-mail address and display name.
 */
using System;
using System.Linq;
using Xunit;
using static CalveNex.Tools.OfficeCommunicatorMonitor.Tests.Helpers;

namespace CalveNex.Tools.OfficeCommunicatorMonitor.Tests
{
    public class CommunicatorServiceTests : IDisposable
    {
        private CommunicatorService _service;

        /// <summary>
        /// The roster must be written before the service is built, so the client reads this test's
        /// contacts; the default roster has five lines, the first being the signed-in user.
        /// </summary>
        private CommunicatorService Open(string roster = Roster)
        {
            WriteRoster(roster);
            return _service = new CommunicatorService();
        }

        /// <summary>
        /// Unhooks the service from the stand-in, which would otherwise go on answering later
        /// tests' roster changes.
        /// </summary>
        public void Dispose()
        {
            if (_service != null)
                _service.Dispose();
        }

        [Fact]
        public void PublicCalls_ReadTheClientsRoster()
        {
            CommunicatorService service = Open();
            string sipUri, displayName;

            Assert.Equal("me@contoso.com", service.CurrentUser.SigninName);
            // Four, not five: the first roster line is the user and is not one of the contacts.
            Assert.Equal(4, service.GetMyContacts().Count);
            // Groups follow the first appearance of their members in the file, and each lists its
            // sign-in names in file order; the user's empty group is not among them.
            Assert.Equal(new[] { "Team:alice@contoso.com,bob@contoso.com", "Friends:carol@contoso.com,frank@contoso.com" },
                         service.GetMyGroups().Select(g => g.Name + ":" + string.Join(",", g.Contacts.Select(c => c.SigninName))));

            service.GetContactDetails("alice@contoso.com", out sipUri, out displayName);
            Assert.Equal("alice@contoso.com", sipUri);
            Assert.Equal("Alice Smith", displayName);

            // FindContact is reached through reflection, as it returns the client's own contact; a
            // name not on the roster still gives a contact that echoes the name with UNKNOWN
            // status.
            var unknown = Detail(Call(service, "FindContact", "nobody@contoso.com"));
            Assert.Equal("nobody@contoso.com", unknown.SigninName);
            Assert.Equal(CommunicatorStatus.UNKNOWN, unknown.Status);
        }

        [Fact]
        public void Status_SetAppliesToClientAndRaisesOnce_SameValueRaisesNothing()
        {
            CommunicatorService service = Open();
            int raised = 0;
            service.StatusChanged += (s, e) => raised++;

            service.Status = CommunicatorStatus.BUSY;
            // Setting the status it already has raises nothing, so the count stays at 1.
            service.Status = CommunicatorStatus.BUSY;

            Assert.Equal(1, raised);
            // Reading the file shows that the new status reached the user's line and not just the
            // service.
            Assert.Equal("BUSY", RosterStatus("me@contoso.com"));
        }

        [Fact]
        public void ContactDetail_OfNullContact_IsEmpty()
        {
            // A ContactDetail built with no contact behind it must still give empty names, UNKNOWN
            // and a default time instead of failing.
            var contact = Detail(null);

            Assert.Null(contact.SigninName);
            Assert.Null(contact.FriendlyName);
            Assert.Equal(CommunicatorStatus.UNKNOWN, contact.Status);
            Assert.Equal(default(DateTime), contact.LastUpdated);
        }

        [Fact]
        public void GetContactDetails_EchoedNameMeansNotResolved()
        {
            CommunicatorService service = Open();
            string sipUri, displayName;

            // A sign-in name that the client only echoes back counts as not found, in both
            // overloads.
            service.GetContactDetails("nobody@contoso.com", out displayName);
            Assert.Null(displayName);
            service.GetContactDetails("nobody@contoso.com", out sipUri, out displayName);
            Assert.Null(sipUri);
            Assert.Null(displayName);

            // A known contact whose status is UNKNOWN passes the second lookup.
            service.GetContactDetails("frank@contoso.com", out displayName);
            Assert.Equal("Frank Black", displayName);
        }

        [Fact]
        public void ResolveContact_TriesSigninNameThenSmtpThenDisplayName()
        {
            // Dan's e-mail address is Bob's sign-in name, and his display name is Bob's e-mail.
            CommunicatorService service = Open(Roster + "dan@contoso.com|bob@contoso.com|robert.jones@contoso.com|BUSY|Friends\n");
            string sipUri, displayName;

            // The sign-in step wins and returns the text with its own case kept, although the
            // added contact's e-mail address matches it without regard to case.
            service.ResolveContact("BOB@contoso.com", out sipUri, out displayName);
            Assert.Equal("BOB@contoso.com", sipUri);
            Assert.Equal("Bob Jones", displayName);

            // This text is not a sign-in name, so the SMTP step runs before the display-name step
            // and the AWAY contact's sign-in name is returned.
            service.ResolveContact("robert.jones@contoso.com", out sipUri, out displayName);
            Assert.Equal("bob@contoso.com", sipUri);

            // A display name containing a comma is matched by the last step and returned
            // unchanged.
            service.ResolveContact("White, Carol", out sipUri, out displayName);
            Assert.Equal("carol@contoso.com", sipUri);
            Assert.Equal("White, Carol", displayName);

            // When all three steps fail, both outputs are null.
            service.ResolveContact("nobody", out sipUri, out displayName);
            Assert.Null(sipUri);
            Assert.Null(displayName);
        }
    }
}
