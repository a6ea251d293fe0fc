/*
 * Contract for running a named digest rule, optionally limited by a time.
 */
using System;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.Notifications
{
    public interface INotificationsModule
    {
        void ProcessDigestBasedRule(Vault vault, string ruleName, DateTime? after);
    }
}
