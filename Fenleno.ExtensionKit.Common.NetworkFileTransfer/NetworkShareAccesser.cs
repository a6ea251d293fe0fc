using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using NLog;

namespace Fenleno.ExtensionKit.Common.NetworkFileTransfer
{
    /// <summary>
    /// Provides UNC-Path access to a given share point. Provide Username and Password for
    /// accessing a secured SharePoint.
    /// </summary>
    public class NetworkShareAccesser : IDisposable
    {
        //------------------------------------------------------------------------------
        // Public members

        /// <summary>
        /// Disconnects from the network share.
        /// </summary>
        public void Dispose()
        {
            // Disposal does not check whether the connect succeeded, but an instance whose connect
            // fails is never returned to a caller.
            DisconnectFromShare();
        }

        //------------------------------------------------------------------------------
        // Private members

        /// <summary>
        /// Constants for Windows API calls.
        /// </summary>
        /// <description>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa385413.aspx
        /// </description>
        private const int RESOURCE_CONNECTED = 0x00000001;
        private const int RESOURCE_GLOBALNET = 0x00000002;
        private const int RESOURCE_REMEMBERED = 0x00000003;
        private const int RESOURCETYPE_ANY = 0x00000000;
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int RESOURCETYPE_PRINT = 0x00000002;
        private const int RESOURCEDISPLAYTYPE_GENERIC = 0x00000000;
        private const int RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001;
        private const int RESOURCEDISPLAYTYPE_SERVER = 0x00000002;
        private const int RESOURCEDISPLAYTYPE_SHARE = 0x00000003;
        private const int RESOURCEDISPLAYTYPE_FILE = 0x00000004;
        private const int RESOURCEDISPLAYTYPE_GROUP = 0x00000005;
        private const int RESOURCEUSAGE_CONNECTABLE = 0x00000001;
        private const int RESOURCEUSAGE_CONTAINER = 0x00000002;
        private const int CONNECT_INTERACTIVE = 0x00000008;
        private const int CONNECT_PROMPT = 0x00000010;
        private const int CONNECT_REDIRECT = 0x00000080;
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;
        private const int CONNECT_COMMANDLINE = 0x00000800;
        private const int CONNECT_CMD_SAVECRED = 0x00001000;
        private const int CONNECT_LOCALDRIVE = 0x00000100;
        private const int NO_ERROR = 0;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_ALREADY_ASSIGNED = 85;
        private const int ERROR_BAD_DEVICE = 1200;
        private const int ERROR_BAD_NET_NAME = 67;
        private const int ERROR_BAD_PROVIDER = 1204;
        private const int ERROR_CANCELLED = 1223;
        private const int ERROR_EXTENDED_ERROR = 1208;
        private const int ERROR_INVALID_ADDRESS = 487;
        private const int ERROR_INVALID_PARAMETER = 87;
        private const int ERROR_INVALID_PASSWORDNAME = 1216;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ERROR_NO_NET_OR_BAD_PATH = 1203;
        private const int ERROR_NO_NETWORK = 1222;
        private const int ERROR_BAD_PROFILE = 1206;
        private const int ERROR_CANNOT_OPEN_PROFILE = 1205;
        private const int ERROR_DEVICE_IN_USE = 2404;
        private const int ERROR_NOT_CONNECTED = 2250;
        private const int ERROR_OPEN_FILES = 2401;

        /// <summary>
        /// WNetUseConnection
        /// </summary>
        /// <description>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa385413.aspx
        /// </description>
        /// <param name="hwndOwner">Not used.</param>
        /// <param name="lpNetResource">The network resource to use.</param>
        /// <param name="lpPassword">The password of the user.</param>
        /// <param name="lpUserID">The name of the user.</param>
        /// <param name="dwFlags">Flag to assign.</param>
        /// <param name="lpAccessName">Not used.</param>
        /// <param name="lpBufferSize">Not used.</param>
        /// <param name="lpResult">Not used.</param>
        /// <returns>Returns a non transparent int.</returns>
        [DllImport("Mpr.dll")]
        private static extern int WNetUseConnection(
            IntPtr hwndOwner,
            NETRESOURCE lpNetResource,
            string lpPassword,
            string lpUserID,
            int dwFlags,
            string lpAccessName,
            string lpBufferSize,
            string lpResult
        );

        //------------------------------------------------------------------------------

        /// <summary>
        /// WNetCancelConnection2
        /// </summary>
        /// <description>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa385427.aspx
        /// </description>
        /// <param name="lpName">Name of the network resource being disconnected.</param>
        /// <param name="dwFlags">Defines handling of the connection.</param>
        /// <param name="fForce">Flag to indicate whether the connection can be ignored.</param>
        /// <returns>Returns an int to indicate whether an error occured.</returns>
        [DllImport("Mpr.dll")]
        private static extern int WNetCancelConnection2(
            string lpName,
            int dwFlags,
            bool fForce
        );

        //------------------------------------------------------------------------------

        /// <summary>
        /// Structure used for network operations...
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            /// <summary>
            /// The unset fields keep these defaults, and only dwType and RemoteName are set before
            /// the call.
            /// </summary>
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string LocalName = "";
            public string RemoteName = "";
            public string Comment = "";
            public string Provider = "";
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Construct a new NetworkShareAccesser instance.
        /// </summary>
        /// <param name="path">Path to access</param>
        /// <param name="username">Username for the share</param>
        /// <param name="password">Password for the share</param>
        public static NetworkShareAccesser Access(string path, string domain, string username, string password)
        {
            return new NetworkShareAccesser(path, domain, username, password);
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <description>
        /// Connects to a network share by authenticating credentials for the session.
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa385413.aspx
        /// </description>
        /// <param name="path">Path to the network share.</param>
        /// <param name="username">Username for the login.</param>
        /// <param name="password">Password for the login.</param>
        private NetworkShareAccesser(string path, string domain, string username, string password)
        {
            ConnectToShare(path, domain, username, password);
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Connects to the network share.
        /// </summary>
        /// <description>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa385413.aspx
        /// </description>
        /// <param name="path">Path to connect.</param>
        /// <param name="username">Username to connect.</param>
        /// <param name="password">Password to connect.</param>
        private void ConnectToShare(string path, string domain, string username, string password)
        {
            // A path that does not start with two slashes falls back to a session with the local
            // machine.
            _remoteUncName = @"\\localhost";
            if (path.StartsWith(@"\\") || path.StartsWith("//"))
            {
                // Only the server part is kept. For "\\srv\share\dir" the server is "srv", so the
                // session covers the whole server, not one share.
                string server = path.Substring(2);
                // If any forward slash appears in the path, it is used as the separator even when
                // the path starts with backslashes.
                var separator = path.Contains("/") ? "/" : @"\";
                server = server.Contains(separator) ? server.Substring(0, server.IndexOf(separator, StringComparison.Ordinal)) : server;
                _remoteUncName = @"\\" + server;
            }

            NETRESOURCE nr = new NETRESOURCE
            {
                dwType = RESOURCETYPE_DISK,
                RemoteName = _remoteUncName
            };

            // Flags of 0 mean the connection is neither stored in the user profile nor reconnected
            // at logon. A blank username passes null, so the current credentials are used.
            var result = WNetUseConnection(
                IntPtr.Zero,
                nr,
                password,
                string.IsNullOrWhiteSpace(username) ? null : domain + "\\" + username,
                0,
                null,
                null,
                null);

            // Any nonzero code, such as a wrong password or an existing session under different
            // credentials, becomes a Win32Exception carrying that code.
            if (result != NO_ERROR)
            {
                throw new Win32Exception(result);
            }

            _logger.Trace("Connected to {RemoteUncName}.", _remoteUncName);
        }

        //------------------------------------------------------------------------------

        /// <summary>
        /// Disconnect from UNC share.
        /// </summary>
        private void DisconnectFromShare()
        {
            // The check is a guard, since the constructor always sets the name before the
            // connection is attempted.
            if (!string.IsNullOrWhiteSpace(_remoteUncName))
            {
                // A failed cancel, for example while another session still uses the server, is
                // ignored and leaves no log entry. With the force flag false, a disconnect with
                // open files fails instead of closing them.
                if (WNetCancelConnection2(_remoteUncName, CONNECT_UPDATE_PROFILE, false) == NO_ERROR)
                {
                    _logger.Trace("Disconnected from {RemoteUncName}.", _remoteUncName);
                }
            }
        }

        //------------------------------------------------------------------------------
        // Private members

        /// <summary>
        /// Custom logger for the class NetworkShareAccesser.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Network share connection path.
        /// </summary>
        private string _remoteUncName;
        //------------------------------------------------------------------------------
    }
}
