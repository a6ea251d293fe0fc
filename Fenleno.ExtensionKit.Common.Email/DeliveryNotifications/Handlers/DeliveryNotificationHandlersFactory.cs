/*
 * Routes an incoming delivery notification to the object it refers to and counts it against a
 * record in Named Value Storage. The record is keyed by the original message ID (the In-Reply-To
 * value) and holds the target ObjVer string, a flag for saving the notification and processed and
 * total counts. ProcessDeliveryNotification reads the record, parses the object, builds the
 * handlers and runs them. It then increments the processed count, writing the record back or
 * removing it once the count reaches the total. A missing key counts as already processed.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.Common.Email.DeliveryNotifications.Handlers
{
    public static class DeliveryNotificationHandlersFactory
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static void ProcessDeliveryNotification(Vault vault, byte[] body, string subject, string inReplyTo, string status, string nvsNamespace)
        {
            if (string.IsNullOrWhiteSpace(inReplyTo))
                return;

            var nvsValue = GetNotificationFromNvs(vault, subject, inReplyTo, nvsNamespace);
            if(nvsValue == null)
                return;

            ObjID obj = GetObjectForUpdate(nvsValue.ObjVerID);
            if (obj == null)
                return;

            var handlers = GetHandlers(nvsValue, status)?.ToList();
            if (handlers == null || !handlers.Any())
                return;

            // The record was just read, so this returns only if the key has been removed since
            // then.
            if (IsNotificationProcessed(vault, inReplyTo, nvsNamespace))
                return;

            // Handlers are called through ExecuteAction, not TryExecuteAction, so a handler
            // exception propagates and the notification is not counted.
            ExecuteHandlers(vault, body, subject, inReplyTo, handlers, obj, nvsValue);

            // If the key vanished while the handlers ran, the count cannot be updated, so this is
            // reported as an error.
            if (IsNotificationProcessed(vault, inReplyTo, nvsNamespace))
                throw new Exception("Notification already processed.");

            if (!MarkNotificationProcessed(vault, subject, inReplyTo, nvsNamespace))
                throw new Exception("Unable to mark notification processed.");
        }

        private static void ExecuteHandlers(Vault vault, byte[] message, string subject, string inReplyTo, IEnumerable<DeliveryNotificationBaseHandler> handlers, ObjID obj, EmailNotificationNvs nvsValue)
        {
            // The object is built with version -1 and refreshed so handlers act on its current
            // state.
            var objVerEx = new ObjVerEx(vault, obj.Type, obj.ID, -1);
            objVerEx.Refresh();

            // Handlers run in list order; a null handler is skipped.
            foreach (var handler in handlers ?? new List<DeliveryNotificationBaseHandler>())
                if (handler != null)
                    handler.ExecuteAction(objVerEx, message, subject, inReplyTo, nvsValue);
        }

        private static IEnumerable<DeliveryNotificationBaseHandler> GetHandlers(EmailNotificationNvs nvsValue, string status)
        {
            if (nvsValue == null)
                yield break;

            // A handler is added only when the record asks for the notification to be saved, so a
            // record without the flag yields an empty list and ProcessDeliveryNotification stops.
            if (nvsValue.SaveDeliveryNotification)
                yield return new AddDeliveryNotificationToObjectHandler(status);
        }

        private static MFilesAPI.ObjID GetObjectForUpdate(string objVerString)
        {
            if (!MFiles.VAF.Common.MFUtils.IsObjVerString(objVerString))
            {
                _logger.Trace("Value {NvsKey} is not a valid ObjVer ID.", objVerString);
                return null;
            }

            try
            {
                var objVer = MFiles.VAF.Common.MFUtils.ParseObjVerString(objVerString);
                // Only the object identity is kept; the parsed version is dropped, and the object
                // is later opened by ID.
                return objVer?.ObjID;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error getting object {Obj}.", objVerString);
                return null;
            }
        }

        private static bool MarkNotificationProcessed(Vault vault, string messageSubject, string originalMessageId, string nvsNamespace)
        {
            var nvsValue = GetNotificationFromNvs(vault, messageSubject, originalMessageId, nvsNamespace);

            if (nvsValue == null)
                return false;

            ++nvsValue.ProcessedNotifications;

            // With TotalNotifications 2: the first notification raises the count to 1 and saves
            // the record; the second raises it to 2 and removes the key, so a third finds no
            // record and is ignored.
            if(nvsValue.ProcessedNotifications < nvsValue.TotalNotifications) 
                return SaveNotificationToNvs(vault, originalMessageId, nvsValue, nvsNamespace);
            else
                return RemoveNotificationFromNvs(vault, messageSubject, originalMessageId, nvsNamespace);
        }

        private static bool IsNotificationProcessed(Vault vault, string originalMessageId, string nvsNamespace)
        {
            if (string.IsNullOrWhiteSpace(originalMessageId))
                return false;

            // Only whether the key can be read matters; the value is discarded, and any failed
            // read counts as processed.
            return !vault.TryGetValueFromNVS(originalMessageId, out EmailNotificationNvs _, nvsNamespace, MFNamedValueType.MFNotDefinedType);
        }

        private static bool SaveNotificationToNvs(Vault vault, string originalMessageId, EmailNotificationNvs notification, string nvsNamespace)
        {
            // The whole record is serialized to JSON and overwrites the value under the same key.
            var result = vault.TrySetValueToNVS(originalMessageId, Newtonsoft.Json.JsonConvert.SerializeObject(notification), nvsNamespace, MFNamedValueType.MFNotDefinedType);
            _logger.Trace("Updated key {NvsKey} in NVS namespace {NvsNamespace}.", originalMessageId, nvsNamespace);
            return result;
        }

        private static EmailNotificationNvs GetNotificationFromNvs(Vault vault, string messageSubject, string originalMessageId, string nvsNamespace)
        {
            if (string.IsNullOrWhiteSpace(originalMessageId))
            {
                _logger.Trace("E-mail message with subject {EmailMessage} has an empty ID.", messageSubject);
                return null;
            }
            // A failed lookup is only logged; the out value is returned, and callers treat null as
            // no record.
            if (!vault.TryGetValueFromNVS(originalMessageId, out EmailNotificationNvs nvsValue, nvsNamespace, MFNamedValueType.MFNotDefinedType))
            {
                _logger.Trace("No value found in NVS namespace {NvsNamespace} under key {NvsKey} for e-mail message {EmailMessage}.", nvsNamespace, originalMessageId, messageSubject);
            }

            return nvsValue;
        }

        private static bool RemoveNotificationFromNvs(Vault vault, string messageSubject, string originalMessageId, string nvsNamespace)
        {
            if (string.IsNullOrWhiteSpace(originalMessageId))
            {
                _logger.Trace("E-mail message with subject {EmailMessage} has an empty ID.", messageSubject);
                return false;
            }
            else if (!vault.TryRemoveValueFromNVS(originalMessageId, out Exception ex, nvsNamespace, MFNamedValueType.MFNotDefinedType))
            {
                _logger.Warn(ex, "Error removing key {NvsKey} from NVS namespace {NvsNamespace}.", originalMessageId, nvsNamespace);
                return false;
            }

            _logger.Trace("Removed key {NvsKey} from NVS namespace {NvsNamespace}.", originalMessageId, nvsNamespace);
            return true;
        }
    }
}
