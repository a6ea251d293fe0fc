/*
 * Builds a new vault object from a source object using the configured type, class, name and
 * property setters. The public CreateObject fills a property builder, falling back to the source's
 * class and title when those settings give null. It then hands the builder to the protected
 * overload, which creates the object with the source's files and returns a refreshed handle to its
 * first version. The overload is virtual, so a subclass can change how the object is created while
 * reusing the property assembly.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    [DataContract]
    public class ObjectSetter
    {

        /// <summary>
        /// Type of the object to create.
        /// </summary>
        [JsonConfEditor(Label = "Object type", IsRequired = false, HelpText = "Object type.")]
        [MFObjType(AllowEmpty = true)]
        [DataMember(Order = 0, Name = nameof(Type), IsRequired = false)]
        public virtual MFIdentifier Type { get; set; }

        /// <summary>
        /// Class of the object to create.
        /// </summary>
        [JsonConfEditor(Label = "Class", IsRequired = false, HelpText = "Object class.")]
        [MFClass(AllowEmpty = true)]
        [DataMember(Order = 1, Name = nameof(Class), IsRequired = false)]
        public virtual MFIdentifier Class { get; set; }

        /// <summary>
        /// Name of the object to create.
        /// </summary>
        [JsonConfEditor(Label = "Name", IsRequired = false, HelpText = "Collection name. If not set, using source object's name.", TypeEditor = "placeholderText")]
        [DataMember(Order = 2, Name = nameof(Name), IsRequired = false)]
        public string Name { get; set; }

        /// <summary>
        /// Properties to set.
        /// </summary>
        [JsonConfEditor(Label = "Properties", HelpText = "Properties that will be set on object. Can be either static or dynamic, referencing properties from source.", ChildName = "Property setter")]
        [DataMember(Order = 10, Name = nameof(Properties))]
        public List<PropertySetters.PropertySetterFromSource> Properties { get; set; } = new List<PropertySetters.PropertySetterFromSource>();

        public ObjVerEx CreateObject(ObjVerEx source)
        {
            MFPropertyValuesBuilder propertyBuilder =
                            new MFPropertyValuesBuilder(source.Vault)
                                    .SetClass(Class ?? source.Class);
            // Placeholders in Name are expanded against the source object; when the expansion
            // gives null, the new object takes the source's title.
            propertyBuilder.SetTitle(
                            source.ExpandPlaceholderText(Name) ?? source.Title);
            foreach (var property in Properties)
            {
                // Passing -1 as the index appends each setter's value, so values follow the class
                // and title in list order.
                propertyBuilder.Values.Add(-1,
                                property.CreatePropertyValue(source));
            }
            return CreateObject(source, propertyBuilder);
        }
        protected virtual ObjVerEx CreateObject(
                        ObjVerEx source,
                        MFPropertyValuesBuilder props)
        {
            // An unset Type falls back to the source's object type, so a setter configured with
            // only a class creates an object of the same type as the source.
            var type = Type
                            ?? source.Type;
            // The new object copies the source's single-file flag, so a single-file source
            // produces a single-file object.
            bool singleFile = source.GetProperty(MFilesAPI.MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject).GetValue<bool>();
            // The source's files are converted into source files for the new object, and the final
            // true argument checks the new object in when it is created.
            var objectID = source.Vault.ObjectOperations
                            .CreateNewObjectExQuick((int)type,
                                                    props.Values,
                                                    MFFileHelper.ObjectFilesToSourceFiles(source.Vault, source),
                                                    singleFile,
                                                    true);
            // A newly created object is at version 1, so the handle is built from the returned ID;
            // Refresh loads its current data from the vault before it is returned.
            var obj = new ObjVerEx(source.Vault, (int)type, objectID, 1);
            obj.Refresh();
            return obj;
        }

    }
}
