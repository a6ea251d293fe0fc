/*
 * Chooses which user value to act as for an object, based on the configured impersonation type. It
 * either gives no user, reads the object's last-modified-by property, or walks the object's
 * history for the first version whose last-modified-by lookup has a positive item ID.
 */
using System.Runtime.Serialization;

using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class Impersonation
    {
        [DataMember(Order = 0, Name = "Type")]
        [JsonConfEditor(IsRequired = false, HelpText = "Impersonation type.")]
        public ImpersonationType? Type { get; set; }

        public PropertyValue GetUser(ObjVerEx obj)
        {
            switch (Type)
            {
                // An unset Type also lands here, since a null nullable enum matches no case label.
                default:
                case ImpersonationType.None:
                    {
                        return null;
                    }
                case ImpersonationType.LastModified:
                    {
                        return obj?.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);
                    }
                // Breaks out of the switch so the history scan below runs.
                case ImpersonationType.LastActualUserModified:
                    break;
            }

            // A missing object or history yields an empty sequence and therefore a null result.
            var history = obj?.History ?? new ObjVerEx[0];

            foreach (var ov in history)
            {
                var pv = ov?.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);

                // Versions are checked in the order History returns them; properties without a
                // lookup or with an item ID of zero or less are passed over.
                if (pv is not null && pv.TypedValue?.GetValueAsLookup()?.Item > 0)
                {
                    return pv;
                }
            }

            return null;
        }
    }
}
