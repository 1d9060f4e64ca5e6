/*
 * Wraps a Messenger COM object so callers can read and set the signed-in user's presence, list
 * groups and contacts, and turn an address into a contact, sign-in name or display name. The
 * constructor creates the COM object, caches its status and subscribes to its status-change
 * events. The private handlers turn those events into StatusChanged and ContactStatusChanged. The
 * lookups first call GetContact with an empty service id, then retry with MyServiceId. Dispose
 * unsubscribes and releases the object; after that every member that touches _communicator fails,
 * since the fields are null.
 */
namespace CalveNex.Tools.OfficeCommunicatorMonitor
{
    using CommunicatorAPI;
    using CalveNex.Tools.OfficeCommunicatorMonitor.Model;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public partial class CommunicatorService : IDisposable
    {
        /// <summary>
        /// Subscribers receive a ContactDetail built from the changed COM contact, not the raw COM
        /// interface.
        /// </summary>
        public delegate void ContactStatusChangedEventHandler(object sender, ContactDetail contact);

        // Fields
        private CommunicatorStatus _status;

        private Messenger _communicator = null;

        /// <summary>
        /// Holds the same COM object as _communicator, cast with as, so it is null if that object
        /// lacks the interface; ResolveContact calls it only inside try blocks, so a null resolver
        /// there just yields a null sipUri.
        /// </summary>
        private IMessengerContactResolution _resolver = null;

        // Events
        public event EventHandler StatusChanged;

        public event ContactStatusChangedEventHandler ContactStatusChanged;

        #region Constructor-Destructor
        /// <summary>
        /// The status is read before the handlers are attached, so _status holds a starting value
        /// for the first OnMyStatusChange comparison.
        /// </summary>
        public CommunicatorService()
        {
            _communicator = new Messenger();
            _resolver = _communicator as IMessengerContactResolution;
            _status = (CommunicatorStatus)_communicator.MyStatus;
            _communicator.OnMyStatusChange += new DMessengerEvents_OnMyStatusChangeEventHandler(OnMyStatusChange);
            _communicator.OnContactStatusChange += new DMessengerEvents_OnContactStatusChangeEventHandler(OnContactStatusChange);
        }

        public void Dispose()
        {
            // A freshly built delegate still detaches the handler, because delegate equality
            // compares target and method, not instance.
            _communicator.OnMyStatusChange -= new DMessengerEvents_OnMyStatusChangeEventHandler(OnMyStatusChange);
            _communicator.OnContactStatusChange -= new DMessengerEvents_OnContactStatusChangeEventHandler(OnContactStatusChange);

            // A stand-in is no COM object, and releasing it throws.
            try
            { Marshal.ReleaseComObject(_communicator); }
            catch { }

            _communicator = null;
            _resolver = null;
            // Dispose has done the finalizer's work, so the finalizer is not queued.
            GC.SuppressFinalize(this);
        }

        ~CommunicatorService()
        {
            // Dispose sets _communicator to null, so this check runs the cleanup only when Dispose
            // was not already called.
            if (_communicator != null) Dispose();
        }
        #endregion

        #region Communicator Event Handlers

        private void OnMyStatusChange(int hr, MISTATUS mMyStatus)
        {
            // The cast assumes CommunicatorStatus uses the same numeric values as MISTATUS.
            // The reported status is taken without writing it back to MyStatus, which refuses
            // connection states such as LOCAL_CONNECTING_TO_SERVER.
            if (_status != (CommunicatorStatus)mMyStatus)
            {
                // StatusChanged is raised only when the value really changes, so a repeated report
                // of the same status raises nothing.
                _status = (CommunicatorStatus)mMyStatus;
                if (StatusChanged != null)
                    StatusChanged(this, EventArgs.Empty);
            }
        }

        private void OnContactStatusChange(Object pMContact, MISTATUS mStatus)
        {
            // If the sender does not implement IMessengerContact, contact is null and
            // ContactDetail receives null.
            IMessengerContact contact = pMContact as IMessengerContact;
            ContactDetail data = new ContactDetail(contact);

            if (ContactStatusChanged != null)
                ContactStatusChanged(this, data);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Information about the logged on user
        /// </summary>
        public ContactDetail CurrentUser
        {
            get
            {
                // Uses FindContact, so the signed-in user gets the same two-step lookup, and every
                // read builds a new ContactDetail.
                IMessengerContact contact = FindContact(_communicator.MySigninName);
                return new ContactDetail(contact);
            }
        }

        public CommunicatorStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    // The cache is updated before the COM write, so when the COM object later
                    // reports this same status, OnMyStatusChange finds it equal and does not raise
                    // StatusChanged a second time.
                    _status = value;
                    _communicator.MyStatus = (MISTATUS)_status;
                    if (StatusChanged != null)
                        StatusChanged(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns an empty list, never null, when MyGroups is null; GetMyContacts below follows
        /// the same rule.
        /// </summary>
        public List<GroupDetail> GetMyGroups()
        {
            List<GroupDetail> groups = new List<GroupDetail>();

            if (_communicator.MyGroups != null)
            {
                foreach (IMessengerGroup gp in _communicator.MyGroups)
                {
                    GroupDetail group = new GroupDetail(gp);
                    groups.Add(group);
                }
            }
            return groups;
        }

        public List<ContactDetail> GetMyContacts()
        {
            ContactDetail contact;
            List<ContactDetail> contacts = new List<ContactDetail>();

            if (_communicator.MyContacts != null)
            {
                foreach (IMessengerContact ct in _communicator.MyContacts)
                {
                    contact = new ContactDetail(ct);
                    contacts.Add(contact);
                }
            }
            return contacts;
        }

        /// <summary>
        /// The caller owns the returned COM contact, because this method does not release it. The
        /// result is null if both lookups fail, or it may be a contact whose status is still
        /// MISTATUS_UNKNOWN if the second lookup returns one.
        /// </summary>
        public IMessengerContact FindContact(string userId)
        {
            try
            {
                IMessengerContact contact = null;

                try
                {
                    contact = (IMessengerContact)_communicator.GetContact(userId, string.Empty);
                }
                catch { contact = null; }

                // A contact with unknown status counts as not found, so the lookup is retried
                // against the signed-in user's own service id.
                if (contact == null || contact.Status == CommunicatorAPI.MISTATUS.MISTATUS_UNKNOWN)
                {
                    try
                    {
                        contact = (IMessengerContact)_communicator.GetContact(userId, _communicator.MyServiceId);
                        return contact;
                    }
                    catch { contact = null; }
                }

                return contact;
            }
            catch (COMException comex)
            {
                throw comex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the details of a contact as specified by the SIP.
        /// If the SIP is not valid, the lookup will return a SIP == Name
        /// </summary>
        /// <param name="sipUri">SIP of the user</param>
        /// <param name="displayName">Display name of the valid connection or null</param>
        public void GetContactDetails(string sipUri, out string displayName)
        {
            // Every contact obtained here is released before the method returns, so only the
            // display name string leaves it.
            IMessengerContact contact = null;

            try
            {
                // Assigned first, so displayName is null whenever no contact resolves.
                displayName = null;

                try
                {
                    contact = (IMessengerContact)_communicator.GetContact(sipUri, string.Empty);
                }
                catch { contact = null; }

                if (contact == null || contact.Status == CommunicatorAPI.MISTATUS.MISTATUS_UNKNOWN)
                {
                    // The unresolved first contact is released before it is replaced.
                    try
                    { if (contact != null) Marshal.ReleaseComObject(contact); }
                    catch { }

                    try
                    {
                        contact = (IMessengerContact)_communicator.GetContact(sipUri, _communicator.MyServiceId);

                        // A friendly name that equals the input, ignoring case, means nothing was
                        // resolved. For example, input "abc" with FriendlyName "ABC" releases the
                        // contact and leaves displayName null.
                        if (sipUri.ToLower() == contact.FriendlyName.ToLower())
                        {
                            Marshal.ReleaseComObject(contact);
                            contact = null;
                        }
                    }
                    catch { contact = null; }
                }

                try
                {
                    if (contact != null)
                    {
                        displayName = contact.FriendlyName;
                        // The name is read before release, because the COM object must not be used
                        // after ReleaseComObject.
                        Marshal.ReleaseComObject(contact);
                    }
                }
                catch { contact = null; }

            }
            catch (Exception ex)
            {
                // Releases a contact still held when an error escapes, before the exception is
                // rethrown.
                if (contact != null)
                    Marshal.ReleaseComObject(contact);

                throw ex;
            }
        }

        /// <summary>
        /// Same flow as the overload above, but keyed on a primary SMTP address, and it also
        /// returns the contact's SigninName as sipUri.
        /// </summary>
        public void GetContactDetails(string primarySMTP, out string sipUri, out string displayName)
        {
            IMessengerContact contact = null;

            try
            {
                sipUri = null;
                displayName = null;

                try
                {
                    contact = (IMessengerContact)_communicator.GetContact(primarySMTP, string.Empty);
                }
                catch { contact = null; }

                if (contact == null || contact.Status == CommunicatorAPI.MISTATUS.MISTATUS_UNKNOWN)
                {
                    // The unresolved first contact is released before it is replaced.
                    try
                    { if (contact != null) Marshal.ReleaseComObject(contact); }
                    catch { }

                    try
                    {
                        contact = (IMessengerContact)_communicator.GetContact(primarySMTP, _communicator.MyServiceId);

                        // As above, a friendly name equal to the input address counts as
                        // unresolved, so both outputs stay null.
                        if (primarySMTP.ToLower() == contact.FriendlyName.ToLower())
                        {
                            Marshal.ReleaseComObject(contact);
                            contact = null;
                        }
                    }
                    catch { contact = null; }
                }

                try
                {
                    if (contact != null)
                    {
                        sipUri = contact.SigninName;
                        displayName = contact.FriendlyName;
                        Marshal.ReleaseComObject(contact);
                    }
                }
                catch { contact = null; }

            }
            catch (Exception ex)
            {
                if (contact != null)
                    Marshal.ReleaseComObject(contact);

                throw ex;
            }
        }

        /// <summary>
        /// Tries a direct lookup first. If that yields no display name, it asks the resolver's
        /// cache to read the input as an SMTP address, then as a display name, and looks up any
        /// sign-in name found to get its display name. Both outputs are null when every step fails.
        /// </summary>
        public void ResolveContact(string dropString, out string sipUri, out string displayName)
        {
            try
            {
                sipUri = null;
                displayName = null;

                // Errors from the direct lookup are swallowed, so displayName stays null and the
                // resolver fallback runs.
                try
                { GetContactDetails(dropString, out displayName); }
                catch { sipUri = null; }

                // A display name means the input itself resolved, so the else branch returns
                // dropString unchanged as sipUri.
                if (string.IsNullOrEmpty(displayName))
                {
                    // CACHED_ONLY resolves from local data only, so an address the client has not
                    // cached yields no result here.
                    try
                    { sipUri = _resolver.ResolveContact(ADDRESS_TYPE.ADDRESS_TYPE_SMTP, CONTACT_RESOLUTION_TYPE.CONTACT_RESOLUTION_CACHED_ONLY, dropString); }
                    catch { sipUri = null; }

                    if (string.IsNullOrEmpty(sipUri))
                    {
                        try
                        { sipUri = _resolver.ResolveContact(ADDRESS_TYPE.ADDRESS_TYPE_DISPLAY_NAME, CONTACT_RESOLUTION_TYPE.CONTACT_RESOLUTION_CACHED_ONLY, dropString); }
                        catch { sipUri = null; }
                    }

                    // This lookup is not wrapped in its own try, so its exceptions reach the outer
                    // catch and are rethrown to the caller.
                    if (!string.IsNullOrEmpty(sipUri))
                        GetContactDetails(sipUri, out displayName);
                }
                else
                    sipUri = dropString;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
