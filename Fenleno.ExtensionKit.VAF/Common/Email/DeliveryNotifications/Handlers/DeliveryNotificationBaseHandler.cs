/*
 * Base class for actions taken on a vault object when a delivery notification e-mail arrives. Each
 * handler keeps the status string it was built with, and subclasses implement ExecuteAction.
 */
using MFiles.VAF.Common;
using MimeKit;
using System.Runtime.CompilerServices;
using Fenleno.ExtensionKit.VAF.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.Common.Email.DeliveryNotifications.Handlers
{
    public abstract class DeliveryNotificationBaseHandler
    {
        private readonly string _status;

        protected string Status => _status;

        protected DeliveryNotificationBaseHandler(string status)
        {
            _status = status;
        }

        public abstract void ExecuteAction(ObjVerEx obj, MimeMessage message, EmailNotificationNvs nvsValue);
    }
}
