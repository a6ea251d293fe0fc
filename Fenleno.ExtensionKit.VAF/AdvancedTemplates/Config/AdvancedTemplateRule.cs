/*
 * Holds one advanced-template rule's settings, bound from configuration through the data-contract
 * members and described to the configuration editor by the JsonConfEditor and MF* attributes.
 * ObjectMatches decides whether an object falls under the rule. The object must be of the
 * configured object type and carry a filled-in value in the configured original-template property.
 * The lists of classes to clone and of properties to remove or override are only stored here, and
 * nothing in this class reads them.
 */
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.AdvancedTemplates.Config
{
    /// <summary>
    /// The editor names each rule entry after its ObjType value and labels child entries
    /// AdvancedTemplateRule.
    /// </summary>
    [DataContract]
    [JsonConfEditor(
        NameMember = nameof(ObjType),
        ChildName = "AdvancedTemplateRule"
    )]
    public class AdvancedTemplateRule: Rule
    {
        private MFIdentifier _objType;

        [OptionallyRequired]
        [DataMember(
            Name = "ObjType",
            Order = 10
        )]
        [JsonConfEditor(
            Label = "Object Type",
            HelpText = "Object type that this rule is applied to."
        )]
        [MFObjType(
            Required = false,
            AllowEmpty = true
        )]
        public MFIdentifier ObjType
        {
            get => _objType;
            set => _objType = value;
        }

		
        private MFIdentifier _originalTemplatePropertyDef;

        [OptionallyRequired]
        [DataMember(
            Name = "OriginalTemplatePropertyDef",
            Order = 11
        )]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Original Template Property",
            HelpText = "Property definition on the selected object type that will hold reference to the original template."
        )]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier OriginalTemplatePropertyDef
        {
            get => _originalTemplatePropertyDef;
            set => _originalTemplatePropertyDef = value;
        }
		
		
        /// <summary>
        /// None of the three lists has an initializer, so each stays null unless configuration
        /// supplies it.
        /// </summary>
        private List<MFIdentifier> _classesToClone;

        [DataMember(
            Name = "ClassesToClone",
            Order = 12
        )]
        [JsonConfEditor(
            Label = "Classes of references to clone",
            HelpText = "Classes of references on original template that will be cloned, to the templated object."
        )]
        [MFClass(
            Required = false,
            AllowEmpty = true
        )]
        public List<MFIdentifier> ClassesToClone
        {
            get => _classesToClone;
            set => _classesToClone = value;
        }

        private List<MFIdentifier> _propsToRemove;

        [DataMember(
            Name = "PropsToRemove",
            Order = 13
        )]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Properties to remove",
            HelpText = 
                "Properties to remove from templated object and its cloned references. \nThe following proeperties are always removed: " +
                "\n\tCreated, " +
                "\n\tCreatedBy, " +
                "\n\tLastModified, " +
                "\n\tLastModifiedBy, " +
                "\n\tStatusChanged, " +
                "\n\tDeleted, " +
                "\n\tDeletedBy, " +
                "\n\tIsTemplate, " +
                "\n\tStateEntered, " +
                "\n\tSingleFileObject"
        )]
        [MFPropertyDef(AllowEmpty = true)]
        public List<MFIdentifier> PropsToRemove
        {
            get => _propsToRemove;
            set => _propsToRemove = value;
        }

        private List<MFIdentifier> _propsToOverride;

        [DataMember(
            Name = "PropsToOverride",
            Order = 14
        )]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Properties to override",
            HelpText = "Properties to override in cloned references with values from templated object."
        )]
        [MFPropertyDef(AllowEmpty = true)]
        public List<MFIdentifier> PropsToOverride
        {
            get => _propsToOverride;
            set => _propsToOverride = value;
        }

        /// <summary>
        /// Returns true only when every check passes. A null object, an unset object type or an
        /// unset original-template property each yields false, so a rule with either setting empty
        /// never matches.
        /// </summary>
        public bool ObjectMatches(ObjVerEx obj)
        {
            if (obj == null)
            {
                return false;
            }

            // When ObjType is unset, ObjType?.ID is null, and an object's type never equals null,
            // so the method returns false; with ObjType ID 101, only objects whose Type is 101 get
            // past this check.
            if (obj.Type != ObjType?.ID)
            {
                return false;
            }

            if (OriginalTemplatePropertyDef == null)
            {
                return false;
            }

            // Looks up the original-template property in the object's property values; a missing
            // property gives null and ends the check below.
            PropertyValue objRef = obj.Properties.SearchForPropertyEx(OriginalTemplatePropertyDef.ID, true);
            if (objRef?.Value == null)
            {
                return false;
            }

            // Being present is not enough: the value must also be non-empty, non-NULL and
            // initialized for the object to count as a match.
            return !objRef.Value.IsEmpty() && !objRef.Value.IsNULL() && !objRef.Value.IsUninitialized();
        }        
    }
}
