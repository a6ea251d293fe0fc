/*
 * Base class for actions run on an object when a delivery notification arrives. Subclasses
 * implement ExecuteAction and receive a status string at construction. TryExecuteAction wraps
 * ExecuteAction, logs any exception as a warning and reports success as a boolean, so callers that
 * use it never see the exception.
 */
using MFiles.VAF.Common;
using NLog;
using System;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Email.DeliveryNotifications.Handlers
{
    public abstract class DeliveryNotificationBaseHandler
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly string _status;

        protected string Status => _status;

        protected DeliveryNotificationBaseHandler(string status)
        {
            _status = status;
        }

        public bool TryExecuteAction(ObjVerEx obj, byte[] body, string subject, string inReplyTo, EmailNotificationNvs nvsValue)
        {
            try
            {
                ExecuteAction(obj, body, subject, inReplyTo, nvsValue);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error adding delivery notification {DeliveryNotification} to object {Obj}.", subject, obj.TryGetObjIDString());
                return false;
            }
        }


        public abstract void ExecuteAction(ObjVerEx obj, byte[] body, string subject, string inReplyTo, EmailNotificationNvs nvsValue);
    }
}
