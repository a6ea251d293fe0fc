// The e-mail error thrown by Fenleno.ExtensionKit.Modules.EmailNotifications's EmailNotificationsModule ("Server is not configured").
using System;

namespace Fenleno.ExtensionKit.Common.Email.EmailExceptions
{
    public class EmailException : Exception
    {
        public EmailException(string message) : base(message) { }

        public EmailException(string message, Exception innerException) : base(message, innerException) { }
    }
}
