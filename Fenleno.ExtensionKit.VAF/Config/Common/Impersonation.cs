/*
 * Holds a configurable impersonation choice and turns it, for a given object, into the property
 * value that names a user, or null when no user applies. GetUser either reads the object's current
 * last-modified-by property or walks the object's history for an entry whose last-modified-by
 * lookup holds a positive item ID.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    /// <summary>
    /// For impersonation.
    /// </summary>
    public enum ImpersonationType
    {
        /// <summary>
        /// No impersonation.
        /// </summary>
        None,

        /// <summary>
        /// From last history event that had modification done to it.
        /// </summary>
        LastModified,

        /// <summary>
        /// From last history event modified by an actual user.
        /// </summary>
        LastActualUserModified
    }

    [DataContract]
    public class Impersonation
    {
        /// <summary>
        /// Impersonation type.
        /// </summary>
        [JsonConfEditor(IsRequired = false, HelpText = "Impersonation type.")]
        [DataMember(Order = 0, Name = nameof(Type), IsRequired = false)]
        public ImpersonationType? Type { get; set; }

        public MFilesAPI.PropertyValue GetUser(ObjVerEx obj)
        {
            switch (Type)
            {
                // A Type left unset in configuration behaves the same as None.
                case null:
                case ImpersonationType.None:
                    return null;
                case ImpersonationType.LastModified:
                    if (obj is null) return null;
                    return obj.GetProperty(MFilesAPI.MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);
                case ImpersonationType.LastActualUserModified:
                    // A null object yields an empty array, so the loop is skipped and the method
                    // reaches the final return null; entries are checked in the order History
                    // yields them.
                    foreach (var historyItem in obj?.History ?? new ObjVerEx[0])
                    {
                        var actualUser = historyItem?.GetProperty(MFilesAPI.MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy);
                        if (actualUser is null) continue;

                        // Only a positive lookup item ID is accepted; a zero, negative or missing
                        // lookup moves on to the next history entry.
                        if(actualUser.TypedValue?.GetValueAsLookup()?.Item > 0)
                        {
                            return actualUser;
                        }
                    }
                    break;
            }
            return null;
        }

    }
}
