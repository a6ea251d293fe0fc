/*
 * Defines one configurable template rule. It holds the object type, the property that points back
 * to the original template, the classes to clone, the properties to remove or override, and a
 * search timeout. ObjectMatches decides whether an object falls under the rule. It checks, in
 * order: the object is not null, its type equals ObjType, the template property is configured, and
 * the object holds a real value in that property. It returns false at the first check that fails,
 * logging at trace level.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Rule.Name))]
    public class ExtendedObjectTemplatesRule : Rule
    {
        [OptionallyRequired]
        [DataMember(Order = 10, Name = nameof(ObjType))]
        [JsonConfEditor(Label = "Object Type", HelpText = "Object type that this rule is applied to.")]
        [MFObjType(Required = false, AllowEmpty = true)]
        public MFIdentifier ObjType { get; set; }

        [OptionallyRequired]
        [DataMember(Order = 11, Name = nameof(OriginalTemplatePropertyDef))]
        [JsonConfEditor(IsRequired = true, Label = "Original Template Property", 
            HelpText = "Property definition on the selected object type that will hold reference to the original template.")]
        [MFPropertyDef]
        public MFIdentifier OriginalTemplatePropertyDef { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless the configuration supplies it. The same
        /// holds for PropsToRemove and PropsToOverride.
        /// </summary>
        [DataMember(Order = 12, Name = nameof(ClassesToClone))]
        [JsonConfEditor(Label = "Classes of references to clone", HelpText = "Classes of references on original template that will be cloned, to the new object.")]
        [MFClass(Required = false, AllowEmpty = true)]
        public List<MFIdentifier> ClassesToClone { get; set; }

        [DataMember(Order = 13, Name = nameof(PropsToRemove))]
        [JsonConfEditor(IsRequired = false, Label = "Properties to remove", HelpText = "Properties to remove from new object and its cloned references. \n" +
            "The following properties are always removed: \n\tCreated, \n\tCreatedBy, \n\tLastModified, \n\tLastModifiedBy, \n\tStatusChanged, " +
            "\n\tDeleted, \n\tDeletedBy, \n\tIsTemplate, \n\tStateEntered, \n\tSingleFileObject")]
        [MFPropertyDef(AllowEmpty = true)]
        public List<MFIdentifier> PropsToRemove { get; set; }

        [DataMember(Order = 14, Name = nameof(PropsToOverride))]
        [JsonConfEditor(IsRequired = false, Label = "Properties to override", HelpText = "Properties to override in cloned references with values from new object.")]
        [MFPropertyDef(AllowEmpty = true)]
        public List<MFIdentifier> PropsToOverride { get; set; }

        /// <summary>
        /// The editor limits input to 1–90 and shows it only in Advanced configuration mode. The
        /// setter itself accepts any int, and the default is 60.
        /// </summary>
        [DataMember(Order = 998, Name = nameof(SearchTimeout))]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds.\n This timeout is applied to any search that is executed inside operation (eq. any configured Vault Search, or retrieval of indirectly referenced objects).",
            Hidden = true,
            ShowWhen = ".parent { ._children{.key == 'ConfigurationMode' && .value == 'Advanced'} }")]
        public int SearchTimeout { get; set; } = 60;

        [DataMember(Order = 10100, Name = nameof(BusinessCritical))]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical { get; set; } = false;

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns true only when every check passes. For example, an object of type 0 checked
        /// against a rule whose ObjType ID is 0 and whose template property holds a lookup value
        /// returns true.
        /// </summary>
        public bool ObjectMatches(ObjVerEx obj)
        {
            if (obj is null)
            {
                _logger.Trace("Unable to determine if object matches rule because it is null.");
                return false;
            }

            // ObjType?.ID is a nullable int. When ObjType is null, the comparison is false, so a
            // rule without an object type matches nothing.
            var objMatchesType = obj.Type == ObjType?.ID;
            if (!objMatchesType)
            {
                _logger.Trace("Object {Obj}, version {ObjVer}, matches rule type: {ObjMatchesRuleType}.",
                    obj.TryGetObjIDString(),
                    obj.TryGetObjVerString(),
                    false);
                return false;

            }

            // Without a usable property ID, the template lookup below could not run, so the rule
            // is treated as not matching.
            if (OriginalTemplatePropertyDef?.IsIDAvailable != true)
            {
                _logger.Trace("Original object template reference property is not configured for rules {Rules}.",
                    new[] { Name });
                return false;
            }

            // Both null-conditionals guard the chain: a null Properties collection or a missing
            // property leaves this null, which the next line treats as no reference.
            var objHasOrigObjTemplateRef = obj.Properties?.SearchForPropertyEx(this.OriginalTemplatePropertyDef.ID, true);
            // A value counts as a reference only when it exists, is not empty, is not NULL and is
            // initialized. Any one of these failing makes the result false.
            var objHasTemplateRef = objHasOrigObjTemplateRef?.Value != null && objHasOrigObjTemplateRef.Value.IsEmpty() != true && !objHasOrigObjTemplateRef.Value.IsNULL() && !objHasOrigObjTemplateRef.Value.IsUninitialized();

            _logger.Trace("Object {Obj}, version {ObjVer}, has reference to original template: {ObjHasTemplateRef}.",
                    obj.TryGetObjIDString(),
                    obj.TryGetObjVerString(),
                    objHasTemplateRef);

            return objHasTemplateRef;
        }
    }
}
