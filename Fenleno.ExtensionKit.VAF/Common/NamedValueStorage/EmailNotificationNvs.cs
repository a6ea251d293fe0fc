/*
 * Carries an ObjVerID string and a SaveDeliveryNotification flag as simple backed properties;
 * until set, they are null and false.
 */
namespace Fenleno.ExtensionKit.VAF.Common.NamedValueStorage
{
    public class EmailNotificationNvs
    {

        public string ObjVerID { get => _objVerID; set => _objVerID = value; }
        public bool SaveDeliveryNotification { get => _saveDeliveryNotification; set => _saveDeliveryNotification = value; }

        private string _objVerID;

        private bool _saveDeliveryNotification;

    }
}
