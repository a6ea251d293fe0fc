/*
 * Configuration for creating a new object from a source object. The public CreateObject builds
 * property values first. Class comes from Class, or else from the source's class. The title is the
 * expanded Name placeholder, or else the source's title. After that, each configured setter adds a
 * value evaluated against the source. The protected overload then creates the object in the
 * source's vault, under Type or the source's type, copying the source's files and single-file
 * flag. It returns a refreshed ObjVerEx. Members are virtual so subclasses can change the type,
 * class or creation step.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class ObjectSetter
    {
        [DataMember(Order = 0, Name = "Type")]
        [MFObjType(AllowEmpty = true)]
        [JsonConfEditor(Label = "Object type", IsRequired = false, HelpText = "Object type.")]
        public virtual MFIdentifier Type { get; set; }

        [DataMember(Order = 1, Name = "Class")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Class", IsRequired = false, HelpText = "Object class.")]
        public virtual MFIdentifier Class { get; set; }

        [DataMember(Order = 2, Name = "Name")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Name", IsRequired = false, HelpText = "Collection name. If not set, using source object's name.")]
        public string Name { get; set; }

        [DataMember(Order = 10, Name = "Properties")]
        [JsonConfEditor(ChildName = "Property setter", Label = "Properties", HelpText = "Properties that will be set on object. Can be either static or dynamic, referencing properties from source.")]
        public List<PropertySetterFromSource> Properties { get; set; } = new List<PropertySetterFromSource>();

        public ObjVerEx CreateObject(ObjVerEx source, bool checkIn = true)
        {
            // A null source returns null before any vault access.
            if (source == null)
                return null;

            var builder = new MFPropertyValuesBuilder(source.Vault);
            builder.SetClass(Class ?? (MFIdentifier)source.Class);
            // If placeholder expansion yields null, the source's title is used instead.
            builder.SetTitle(source.ExpandPlaceholderText(Name, true, false) ?? source.Title, Class ?? (MFIdentifier)source.Class);
            foreach (var setter in this.Properties ?? new List<PropertySetterFromSource>())
            {
                if (setter == null)
                    continue;
                // Setters that are null or return no property value are skipped rather than
                // failing creation.
                var prop = setter.CreatePropertyValue(source, null);
                if (prop == null)
                    continue;
                // An index of -1 appends the value to the end of the property values collection.
                builder.Values?.Add(-1, prop);
            }
            return CreateObject(source, builder, checkIn);
        }

        protected virtual ObjVerEx CreateObject(ObjVerEx source, MFPropertyValuesBuilder props, bool checkIn)
        {
            if (source == null)
                return null;

            var type = Type ?? (MFIdentifier)source.Type;
            // The new object takes the source's single-file flag so that it matches the files
            // copied from the source.
            var isSingleFile = source.GetProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject).GetValue<bool>();
            var createdObj = source.Vault?.ObjectOperations?.CreateNewObjectExQuick((int)type, props?.Values,
                source.Vault.ObjectFilesToSourceFiles(source), isSingleFile, checkIn);
            // If creation yields no ID, -1 is used as the object ID; Refresh then loads the
            // object's data from the vault.
            var objVer = new ObjVerEx(source.Vault, (int)type, createdObj ?? -1, -1);
            objVer.Refresh();
            return objVer;
        }
    }
}
