// Gap filled by helper "notify": the e-mail error thrown by 002's EmailNotificationsModule ("Server is not configured"),
// in the namespace its caller imports (Fenleno.ExtensionKit.Common.Email.EmailExceptions); written from that caller.
using System;

namespace Fenleno.ExtensionKit.Common.Email.EmailExceptions
{
    public class EmailException : Exception
    {
        public EmailException(string message) : base(message) { }

        public EmailException(string message, Exception innerException) : base(message, innerException) { }
    }
}
