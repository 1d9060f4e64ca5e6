/*
 * Declares the COM surface used to read presence from the communicator client: lookup enums, two
 * event delegates, three interfaces and the MISTATUS codes. TypeIdentifier gives each type the
 * type library's identity, so the runtime can treat it as the same type as other copies embedded
 * from that library. Groups hand out their contacts as a raw IDispatch collection, and each
 * contact's Status feeds the CommunicatorStatus cast in the model.
 */
namespace CommunicatorAPI
{
    using System;
    using System.Runtime.InteropServices;


    [System.Runtime.InteropServices.TypeIdentifier("2b317e1d-50e5-4f5e-a3a4-fb85206eda48", "CommunicatorAPI.ADDRESS_TYPE")]
    public enum ADDRESS_TYPE
    {
        ADDRESS_TYPE_SMTP = 1,
        ADDRESS_TYPE_DISPLAY_NAME = 2,
        ADDRESS_TYPE_EXTERNAL = 3
    }

    [System.Runtime.InteropServices.TypeIdentifier("2b317e1d-50e5-4f5e-a3a4-fb85206eda48", "CommunicatorAPI.CONTACT_RESOLUTION_TYPE")]
    public enum CONTACT_RESOLUTION_TYPE
    {
        CONTACT_RESOLUTION_CACHED_ONLY = 1,
        CONTACT_RESOLUTION_ANY = 2
    }

    /// <summary>
    /// The contact arrives as an untyped IDispatch object rather than an IMessengerContact, so a
    /// handler has to cast it before reading its name or status.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("2b317e1d-50e5-4f5e-a3a4-fb85206eda48", "CommunicatorAPI.DMessengerEvents_OnContactStatusChangeEventHandler")]
    public delegate void DMessengerEvents_OnContactStatusChangeEventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object pMContact, [In] MISTATUS mStatus);

    [System.Runtime.InteropServices.TypeIdentifier("2b317e1d-50e5-4f5e-a3a4-fb85206eda48", "CommunicatorAPI.DMessengerEvents_OnMyStatusChangeEventHandler")]
    public delegate void DMessengerEvents_OnMyStatusChangeEventHandler([In] int hr, [In] MISTATUS mMyStatus);

    /// <summary>
    /// Only the members used here are declared, so calls go through IDispatch by DispId: a vtable
    /// call past the members left out would land on another member's slot. DispId values must
    /// match the type library or calls bind to the wrong property.
    /// </summary>
    [ComImport, Guid("E7479A0F-BB19-44A5-968F-6F41D93EE0BC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), System.Runtime.InteropServices.TypeIdentifier]
    public interface IMessengerContact
    {
        string FriendlyName { [DispId(0x600)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        MISTATUS Status { [DispId(0x601)] get; }
        string SigninName { [DispId(0x602)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ServiceName { [DispId(0x603)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ServiceId { [DispId(0x609)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// With no InterfaceType attribute this interface defaults to dual, so calls go through its
    /// vtable and ResolveContact must stay the first member declared.
    /// </summary>
    [ComImport, Guid("53A5023D-6872-454A-9A4F-827F18CFBE02"), System.Runtime.InteropServices.TypeIdentifier]
    public interface IMessengerContactResolution
    {
        [DispId(1610743808)] [return: MarshalAs(UnmanagedType.BStr)]
        string ResolveContact([In] ADDRESS_TYPE AddressType, [In] CONTACT_RESOLUTION_TYPE ResolutionType, [In, MarshalAs(UnmanagedType.BStr)] string bstrAddress);
    }

    /// <summary>
    /// Also dual by default, so Contacts and the Name accessors are reached by declaration order
    /// and must keep it.
    /// </summary>
    [ComImport, Guid("E1AF1038-B884-44CB-A535-1C3C11A3D1DB"), System.Runtime.InteropServices.TypeIdentifier]
    public interface IMessengerGroup
    {
        /// <summary>
        /// Typed as object rather than a collection interface, so callers such as GroupDetail
        /// enumerate it through dynamic at run time.
        /// </summary>
        object Contacts { [DispId(0x683)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        string Name { [DispId(0x684)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x684)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// CommunicatorStatus repeats these numbers exactly so a MISTATUS can be cast across directly;
    /// changing a value here means changing it there too.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("2b317e1d-50e5-4f5e-a3a4-fb85206eda48", "CommunicatorAPI.MISTATUS")]
    public enum MISTATUS
    {
        MISTATUS_UNKNOWN = 0,
        MISTATUS_OFFLINE = 1,
        MISTATUS_ONLINE = 2,
        MISTATUS_INVISIBLE = 6,
        MISTATUS_BUSY = 10,
        MISTATUS_BE_RIGHT_BACK = 14,
        MISTATUS_IDLE = 18,
        MISTATUS_AWAY = 34,
        MISTATUS_ON_THE_PHONE = 50,
        MISTATUS_OUT_TO_LUNCH = 66,
        MISTATUS_IN_A_MEETING = 82,
        MISTATUS_OUT_OF_OFFICE = 98,
        MISTATUS_DO_NOT_DISTURB = 114,
        MISTATUS_IN_A_CONFERENCE = 130,
        MISTATUS_ALLOW_URGENT_INTERRUPTIONS = 146,
        MISTATUS_MAY_BE_AVAILABLE = 162,
        MISTATUS_CUSTOM = 178,
        MISTATUS_LOCAL_FINDING_SERVER = 256,
        MISTATUS_LOCAL_CONNECTING_TO_SERVER = 512,
        MISTATUS_LOCAL_SYNCHRONIZING_WITH_SERVER = 768,
        MISTATUS_LOCAL_DISCONNECTING_FROM_SERVER = 1024
    }
}
