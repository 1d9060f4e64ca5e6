/*
 * Mirrors MISTATUS value for value under shorter names, so ContactDetail turns a contact's COM
 * status into this type with a plain cast; each number must match its MISTATUS twin.
 */
namespace CalveNex.Tools.OfficeCommunicatorMonitor
{
    /// <summary>
    /// Denotes the various states and substates of which the Lync Status.
    /// </summary>
    public enum CommunicatorStatus
    {
        /// <summary>
        /// An enum cast keeps any int, so a status code not listed here survives as an unnamed
        /// value.
        /// </summary>
        UNKNOWN = 0,
        OFFLINE = 1,
        ONLINE = 2,
        INVISIBLE = 6,
        BUSY = 10,
        BE_RIGHT_BACK = 14,
        IDLE = 18,
        AWAY = 34,
        ON_THE_PHONE = 50,
        OUT_TO_LUNCH = 66,
        IN_A_MEETING = 82,
        OUT_OF_OFFICE = 98,
        DO_NOT_DISTURB = 114,
        IN_A_CONFERENCE = 130,
        ALLOW_URGENT_INTERRUPTIONS = 146,
        MAY_BE_AVAILABLE = 162,
        CUSTOM = 178,
        LOCAL_FINDING_SERVER = 256,
        LOCAL_CONNECTING_TO_SERVER = 512,
        LOCAL_SYNCHRONIZING_WITH_SERVER = 768,
        LOCAL_DISCONNECTING_FROM_SERVER = 1024
    }
}
