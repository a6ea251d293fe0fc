/*
 * Holds the domain, username and password that every operation class passes to Impersonator. The
 * credentialed constructor opens and disposes one Impersonator, so any exception it raises for
 * these values surfaces at construction, while the parameterless constructor leaves all three
 * fields null.
 */
using System;
using Fenleno.ExtensionKit.Common.Disk;

namespace Fenleno.ExtensionKit.Common.LocalFileTransfer
{
    public class LocalFileSystemConnection
    {
        public readonly string Domain;
        public readonly string Username;
        public readonly string Password;

        public LocalFileSystemConnection()
        {
        }

        public LocalFileSystemConnection(string domain, string username, string password)
        {
            try
            {
                Domain = domain;
                Username = username;
                Password = password;

                using (new Impersonator(domain, username, password))
                {
                    Serilog.Log.Information("Connected to local file system as user {FileSystemUser}",
                        domain + "\\" + username);
                }
            }
            catch (Exception e)
            {
                throw new Exception(
                    "Error connecting to local file system as user " + domain + "\\" + username + ".", e);
            }
        }
    }
}
