/*
 * Plain input model with an object ID string, a file path and a title.
 */
namespace Fenleno.ExtensionKit.Common.Email.DeliveryNotifications.Handlers
{
    public class AddDeliveryNotificationToObjectExtMethodInput
    {
        public string ObjID { get; set; }

        public string FilePath { get; set; }

        public string Title { get; set; }
    }
}
