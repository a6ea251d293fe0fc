/*
 * Processes an incoming delivery notification. Execute takes the original message ID from the
 * In-Reply-To header and loads the record stored under that ID in named value storage. It then
 * resolves the latest version of the referenced object, runs each handler chosen for the record,
 * and deletes the record. If there is no ID, no record, or no readable object, processing stops
 * early and the stored record stays in place. GetHandlers yields the file-saving handler only when
 * the record asks for the notification to be saved.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using MimeKit;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Email.DeliveryNotifications.Handlers
{
    public static class DeliveryNotificationHandlersFactory
    {
        public static void Execute(Vault vault, MimeMessage message, string status)
        {
            string messageId = GetOriginalMessageId(vault, message);

            if (string.IsNullOrWhiteSpace(messageId))
                return;

            EmailNotificationNvs nvsValue = GetNotificationFromNvs(vault, message, messageId);

            if (nvsValue is null)
                return;

            ObjVerEx objVerEx = GetObjectForUpdate(vault, nvsValue?.ObjVerID);

            if (objVerEx is null)
                return;

            // GetHandlers is an iterator, so each handler is created only as this loop enumerates
            // it, with the status passed through.
            IEnumerable<DeliveryNotificationBaseHandler> handlers = GetHandlers(nvsValue, status) ?? new List<DeliveryNotificationBaseHandler>();

            foreach (DeliveryNotificationBaseHandler handler in handlers)
            {
                if (handler is null)
                    continue;

                handler.ExecuteAction(objVerEx, message, nvsValue);
            }

            // The record is removed after every handler has run, so a later reply to the same
            // message finds nothing and stops. If a handler throws, this removal is skipped and
            // the record stays. The boolean result is not used here.
            RemoveNotificationFromNvs(vault, message, messageId);
        }

        private static IEnumerable<DeliveryNotificationBaseHandler> GetHandlers(EmailNotificationNvs nvsValue, string status)
        {
            if (nvsValue is null)
                yield break;

            if (nvsValue.SaveDeliveryNotification)
                yield return new DeliveryNotificationFileToObjectHandler(status);
        }

        /// <summary>
        /// The vault is only null-checked. The ID is the In-Reply-To header, which holds the
        /// message ID of the e-mail being answered, and it is null when the header is absent.
        /// </summary>
        public static string GetOriginalMessageId(Vault vault, MimeMessage message)
        {
            if (message is null || vault is null)
                return null;

            return message.InReplyTo;
        }

        private static ObjVerEx GetObjectForUpdate(Vault vault, string objVerID)
        {
            if (!MFiles.VAF.Common.MFUtils.IsObjVerString(objVerID))
            {
                Log.Verbose("Value {NvsKey} is not a valid ObjVer ID.", objVerID);
                return null;
            }

            try
            {
                // Only the ObjID is kept from the parsed value, so ObjVerEx.Latest loads the
                // newest version whatever version was stored. Parse or lookup errors are logged
                // and give null.
                MFilesAPI.ObjVer objVer = MFiles.VAF.Common.MFUtils.ParseObjVerString(objVerID);

                return ObjVerEx.Latest(vault, objVer?.ObjID);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting object {Obj}.", objVerID);
                return null;
            }
        }

        private static EmailNotificationNvs GetNotificationFromNvs(Vault vault, MimeMessage message, string originalMessageId)
        {
            if (string.IsNullOrWhiteSpace(originalMessageId))
            {
                Log.Verbose(
                    "E-mail message with subject {EmailMessage} has an empty ID.",
                    message?.Subject);

                return null;
            }

            EmailNotificationNvs nvsValue;

            // A failed lookup is only logged. The method returns whatever TryGetValueFromNVS left
            // in the out parameter, and Execute stops if that is null.
            if (!NamedValueStorageOperations.TryGetValueFromNVS(vault, originalMessageId, out nvsValue))
            {
                Log.Verbose(
                    "No value found in NVS namespace {NvsNamespace} under key {NvsKey} for e-mail message {EmailMessage}.",
                    "Fenleno.ExtensionKit.VAF.EmailNotifications",
                    originalMessageId,
                    message.Subject);
            }

            return nvsValue;
        }

        private static bool RemoveNotificationFromNvs(Vault vault, MimeMessage message, string originalMessageId)
        {
            if (string.IsNullOrWhiteSpace(originalMessageId))
            {
                Log.Verbose(
                    "E-mail message with subject {EmailMessage} has an empty ID.",
                    message?.Subject);

                return false;
            }

            // Returns true only when the key was removed. A removal failure is logged with its
            // exception and gives false.
            if (!NamedValueStorageOperations.TryRemoveValueFromNVS(
                vault,
                originalMessageId,
                out Exception removeException))
            {
                Log.Warning(
                    removeException,
                    "Error removing key {NvsKey} from NVS namespace {NvsNamespace}.",
                    originalMessageId,
                    "Fenleno.ExtensionKit.VAF.EmailNotifications");

                return false;
            }

            Log.Verbose(
                "Removed key {NvsKey} from NVS namespace {NvsNamespace}.",
                originalMessageId,
                "Fenleno.ExtensionKit.VAF.EmailNotifications");

            return true;
        }
    }
}
