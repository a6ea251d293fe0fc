/*
 * Gives the property definition IDs, as integers, to remove when an object is created: the
 * built-in created and last-modified stamps and their users, the single-file flag, and several raw
 * numeric IDs. A new array is built on each read.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public static class Constants
    {
        public static int[] PropertiesToRemoveOnObjectCreation
        {
            get
            {
                return new int[] {
                    (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCreated,
                    (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCreatedBy,
                    (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified,
                    (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModifiedBy,
                    24,
                    27,
                    28,
                    37,
                    40,
                    (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject
                };
            }
        }
    }
}
