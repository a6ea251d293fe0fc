// Stand-in for MFilesAPI.ServerRegistryEntry (continued): the server's login accounts with their passwords.
using System;
using System.Collections.Generic;

namespace MFilesAPI
{
    public partial class ServerRegistryEntry
    {
        /// <summary>Login accounts of the server ("user" or "DOMAIN\user") with their passwords.</summary>
        internal readonly Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
