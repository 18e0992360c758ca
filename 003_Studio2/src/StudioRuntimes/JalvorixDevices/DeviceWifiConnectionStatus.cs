/*
 * Lists the Wi-Fi connect steps with readable Description attributes, followed by two sets of
 * alias names mapped onto the same numbers. Code written with any of the three namings therefore
 * compares equal for the same step.
 */
using System.ComponentModel;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>Steps of sending Wi-Fi settings to a device and its joining the network, in order: the connection
    /// view compares them (a step at or past Connected_to_network has the network). The Wi-Fi panel's names are aliases.</summary>
    public enum DeviceWifiConnectionStatus
    {
        /// <summary>
        /// The numbers set the order, and each failure sits just before the step it blocks: 4
        /// before 5 and 7 before 8. So Failed_to_contact_computer (7) is still at or past
        /// Connected_to_network (5) and counts as having the network.
        /// </summary>
        [Description("Not connected to a network")] Disconnected_from_network = 0,
        [Description("Scanning for networks")] Scanning_for_3rd_party_networks = 1,
        [Description("Scanning for nearby networks")] Scanning_for_nearby_networks = 2,
        [Description("Connecting to the network")] Connecting_to_network = 3,
        [Description("Invalid Wi-Fi settings")] Invalid_Wifi_Settings = 4,
        [Description("Connected to the network")] Connected_to_network = 5,
        [Description("Contacting the computer")] Contacting_computer = 6,
        [Description("Could not reach the computer")] Failed_to_contact_computer = 7,
        [Description("Connected to the computer")] Connected_to_computer = 8,

        /// <summary>
        /// Aliases have no numbers of their own; each one equals a step above.
        /// Scanning_for_3rd_party_networks and Connected_to_network have no alias in either set.
        /// Because aliased values are equal, a switch cannot list a name and its alias as separate
        /// cases, and Enum.ToString for such a value may print either name.
        /// </summary>
        [Description("Not connected to a network")] NOT_CONNECTED = Disconnected_from_network,
        [Description("Scanning for nearby networks")] SCANNING_FOR_NETWORKS = Scanning_for_nearby_networks,
        [Description("Connecting to the network")] SENDING_CREDENTIALS = Connecting_to_network,
        [Description("Invalid Wi-Fi settings")] ERROR_DURING_PROCESS = Invalid_Wifi_Settings,
        [Description("Contacting the computer")] CONNECTED_TO_DEVICE = Contacting_computer,
        [Description("Could not reach the computer")] FAILED_TO_CONNECT = Failed_to_contact_computer,
        [Description("Connected to the computer")] IS_CONNECTED = Connected_to_computer,

        /// <summary>
        /// Short names that match the set above one for one.
        /// </summary>
        [Description("Not connected to a network")] Disconnected = Disconnected_from_network,
        [Description("Scanning for nearby networks")] Scanning = Scanning_for_nearby_networks,
        [Description("Connecting to the network")] Connecting = Connecting_to_network,
        [Description("Invalid Wi-Fi settings")] Invalid = Invalid_Wifi_Settings,
        [Description("Contacting the computer")] Contacting = Contacting_computer,
        [Description("Could not reach the computer")] Failed = Failed_to_contact_computer,
        [Description("Connected to the computer")] Connected = Connected_to_computer,
    }
}
