/*
 * Plain object-version record in which -1 marks an unset Type, ID or Version. The static helpers
 * convert it into vault API identifiers, or return null when it is null or uninitialized, or when
 * the vault is null.
 */
using MFiles.VAF.Common;
using System;

namespace Fenleno.ExtensionKit.Common.ExtensionMethods
{
    public class ObjectVersion
    {
        private int type = -1;
        public int Type { get { return this.type; } set { this.type = value; } }

        private int id = -1;
        public int ID { get { return this.id; } set { this.id = value; } }

        private int version = -1;
        public int Version { get { return this.version; } set { this.version = value; } }

        /// <summary>
        /// A null argument leaves all three values at -1.
        /// </summary>
        public ObjectVersion(ObjVerEx obj)
        {
            if (obj != null)
            {
                this.Type = obj.Type;
                this.ID = obj.ID;
                this.Version = obj.Version;
            }
        }

        public bool IsInitialized()
        {
            // Version is not checked, so an object with Type and ID set but Version -1 still
            // counts as initialized.
            return this.Type != -1 && this.ID != -1;
        }

        public static bool IsInitialized(ObjectVersion obj)
        {
            return obj != null && obj.IsInitialized();
        }

        /// <summary>
        /// The vault is only tested for null here and is not otherwise used.
        /// </summary>
        public static MFilesAPI.ObjID ToObjID(ObjectVersion obj, MFilesAPI.Vault vault)
        {
            if (obj == null || !ObjectVersion.IsInitialized(obj) || vault == null)
                return null;

            return new MFilesAPI.ObjIDClass { ID = obj.ID, Type = obj.Type };
        }

        public static MFilesAPI.ObjVer ToObjVer(ObjectVersion obj, MFilesAPI.Vault vault)
        {
            if (obj == null || !ObjectVersion.IsInitialized(obj) || vault == null)
                return null;

            return new MFilesAPI.ObjVerClass() { ID = obj.ID, Type = obj.Type, Version = obj.Version };
        }

        public static ObjVerEx ToObjVerEx(ObjectVersion obj, MFilesAPI.Vault vault)
        {
            if (obj == null || !ObjectVersion.IsInitialized(obj) || vault == null)
                return null;

            // Unlike the other helpers, this one builds an ObjVerEx bound to the given vault.
            return new ObjVerEx(vault, new MFilesAPI.ObjVerClass() { Type = obj.Type, ID = obj.ID, Version = obj.Version });
        }

        public string ToObjIdString()
        {
            return string.Format("({0}-{1})", this.Type, this.ID);
        }

        public string ToObjVerString()
        {
            // For Type 0, ID 15 and Version 3 this gives "(0-15-3)", and ToObjIdString gives
            // "(0-15)".
            return string.Format("({0}-{1}-{2})", this.Type, this.ID, this.Version);
        }
    }
}
