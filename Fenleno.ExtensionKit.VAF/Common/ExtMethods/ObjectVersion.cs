/*
 * Holds an object's type, ID and version as plain integers and turns them back into vault
 * identifiers. The static converters return null rather than building an identifier from missing
 * input.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.ExtMethods
{
    public class ObjectVersion
    {
        public int Type { get; set; }
        public int ID { get; set; }
        public int Version { get; set; }

        public ObjectVersion() { }
        public ObjectVersion(ObjVerEx obj)
        {
            // A null object leaves Type, ID and Version at 0.
            if (obj != null)
            {
                ID = obj.ID;
                Type = obj.Type;
                Version = obj.Version;
            }
        }

        /// <summary>
        /// Returns true unless Type or ID is -1; Version is not checked.
        /// </summary>
        public bool IsInitialized()
        {
            return Type != -1 && ID != -1;
        }
        public static bool IsInitialized(ObjectVersion obj)
        {
            return obj?.IsInitialized() ?? false;
        }

        public static ObjID ToObjID(ObjectVersion obj, Vault vault)
        {
            // Returns null when obj is null, Type or ID is -1, or vault is null. Otherwise it
            // copies only Type and ID.
            if (obj == null || !IsInitialized(obj) || vault == null)
                return null;

            return new ObjIDClass
            {
                ID = obj.ID,
                Type = obj.Type
            };
        }

        public static ObjVer ToObjVer(ObjectVersion obj, Vault vault)
        {
            // Uses the same checks as ToObjID but also copies Version.
            if (obj == null || !IsInitialized(obj) || vault == null)
                return null;

            return new ObjVerClass
            {
                ID = obj.ID,
                Type = obj.Type,
                Version = obj.Version
            };
        }

        /// <summary>
        /// Uses the same checks as ToObjVer, but the identifier is wrapped in an ObjVerEx bound to
        /// the given vault.
        /// </summary>
        public static ObjVerEx ToObjVerEx(ObjectVersion obj, Vault vault)
        {
            if (obj == null || !IsInitialized(obj) || vault == null)
                return null;

            return new ObjVerEx(vault, new ObjVerClass
            {
                ID = obj.ID,
                Type = obj.Type,
                Version = obj.Version
            });
        }
    }
}
