/*
 * Sets ServicePointManager's process-wide allowed protocols to include TLS 1.3. Each time the
 * assignment throws NotSupportedException, it logs a warning and steps down to TLS 1.2, then TLS
 * 1.1, and finally TLS 1.0 alone.
 */
namespace Fenleno.ExtensionKit.Common.Helpers;

using System;
using System.Net;
using Fenleno.ExtensionKit.Common.Exceptions;
using MFilesAPI;
using NLog;

public static class NetworkHelpers
{
    private const SecurityProtocolType Tls13 = (SecurityProtocolType)12288;

    private static ILogger Logger { get; } = NLog.LogManager.GetCurrentClassLogger();

    public static void EnsureLatestTlsVersion()
    {
        try
        {
            // Assigning the combined flags replaces the previous setting entirely rather than
            // adding to it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | Tls13;
        }
        catch (NotSupportedException nse)
        {
            Logger?.Warn(nse, "TLS 1.3 not available");
            try
            {
                // Fallback to TLS 1.2
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException nse2)
            {
                Logger?.Warn(nse2, "TLS 1.2 not available");
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11;
                }
                catch (NotSupportedException nse3)
                {
                    Logger?.Warn(nse3, "TLS 1.1 not available");
                    // This last resort is not wrapped in a try block, so a NotSupportedException
                    // here propagates to the caller.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                }
            }
        }
    }
}
