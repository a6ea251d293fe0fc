/*
 * Stores an object's type, ID and version as plain integers, with -1 meaning unset, and turns them
 * back into vault identity objects. The static converters return null for null input, an unset
 * type or ID, or a null vault. Otherwise they build new ID or version values from the stored
 * numbers.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;

namespace Fenleno.ExtensionKit.Common.ExtMethods
{
    public class ObjectVersion
    {
        public int Type { get; set; } = -1;
        public int ID { get; set; } = -1;
        public int Version { get; set; } = -1;

        public ObjectVersion(ObjVerEx obj)
        {
            // A null object leaves all three fields at -1, so IsInitialized reports false.
            if (obj != null)
            {
                ID = obj.ID;
                Type = obj.Type;
                Version = obj.Version;
            }
        }

        public bool IsInitialized()
        {
            // Version is not checked, so an object with version -1 still counts as initialized and
            // passes -1 on to the converters.
            return Type != -1 && ID != -1;
        }

        public static bool IsInitialized(ObjectVersion obj)
        {
            return obj != null && obj.IsInitialized();
        }

        public static ObjID ToObjID(ObjectVersion obj, Vault vault)
        {
            if (obj == null || !IsInitialized(obj) || vault == null)
            {
                return null;
            }

            return new ObjIDClass() { ID = obj.ID, Type = obj.Type };
        }

        public static ObjVer ToObjVer(ObjectVersion obj, Vault vault)
        {
            if (obj == null || !IsInitialized(obj) || vault == null)
            {
                return null;
            }

            return new ObjVerClass() { ID = obj.ID, Type = obj.Type, Version = obj.Version };
        }

        public static ObjVerEx ToObjVerEx(ObjectVersion obj, Vault vault)
        {
            if (obj == null || !IsInitialized(obj) || vault == null)
            {
                return null;
            }

            return new ObjVerEx(vault, new ObjVerClass() { Type = obj.Type, ID = obj.ID, Version = obj.Version });
        }

        public string ToObjIdString()
        {
            return $"({Type}-{ID})";
        }

        public string ToObjVerString()
        {
            // For example, Type 0, ID 12 and Version 3 give "(0-12-3)".
            return $"({Type}-{ID}-{Version})";
        }
    }
}
