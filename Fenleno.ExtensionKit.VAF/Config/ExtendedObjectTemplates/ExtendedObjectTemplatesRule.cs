/*
 * Describes one extended object template rule: which object type it targets, which property points
 * to the original template, which referenced classes to clone and which properties to remove or
 * override, plus search timeout and logging options. ObjectMatches decides whether an object falls
 * under the rule: it must be of the configured type and carry a non-empty reference to its
 * original template. Each rejection and the final result are logged at verbose level.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedObjectTemplates
{
	[DataContract, JsonConfEditor(NameMember = "Name")]
    public class ExtendedObjectTemplatesRule : Rule
    {

		[OptionallyRequired]
		[DataMember(Name = "ObjType", Order = 10), JsonConfEditor(Label = "Object Type", HelpText = "Object type that this rule is applied to.")]
		[MFObjType(Required = false, AllowEmpty = true)]
		public MFIdentifier ObjType { get; set; }

		[OptionallyRequired]
		[DataMember(Name = "OriginalTemplatePropertyDef", Order = 11), JsonConfEditor(IsRequired = true, Label = "Original Template Property", HelpText = "Property definition on the selected object type that will hold reference to the original template.")]
		[MFPropertyDef()]
		public MFIdentifier OriginalTemplatePropertyDef { get; set; }

		[DataMember(Name = "ClassesToClone", Order = 12), JsonConfEditor(Label = "Classes of references to clone", HelpText = "Classes of references on original template that will be cloned, to the new object.")]
		[MFClass(Required = false, AllowEmpty = true)]
		public List<MFIdentifier> ClassesToClone { get; set; }

		[DataMember(Name = "PropsToRemove", Order = 13), JsonConfEditor(IsRequired = false, Label = "Properties to remove", HelpText = "Properties to remove from new object and its cloned references. \nThe following properties are always removed: \n\tCreated, \n\tCreatedBy, \n\tLastModified, \n\tLastModifiedBy, \n\tStatusChanged, \n\tDeleted, \n\tDeletedBy, \n\tIsTemplate, \n\tStateEntered, \n\tSingleFileObject")]
		[MFPropertyDef(AllowEmpty = true)]
		public List<MFIdentifier> PropsToRemove { get; set; }

		[DataMember(Name = "PropsToOverride", Order = 14), JsonConfEditor(IsRequired = false, Label = "Properties to override", HelpText = "Properties to override in cloned references with values from new object.")]
		[MFPropertyDef( AllowEmpty = true)]
		public List<MFIdentifier> PropsToOverride { get; set; }

		/// <summary>
		/// Defaults to 60 seconds; the editor limits it to 1–90 and hides it unless the sibling
		/// ConfigurationMode setting is Advanced.
		/// </summary>
		[DataMember(Name = "SearchTimeout", Order = 998)]
		[JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false, HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds.\n This timeout is applied to any search that is executed inside operation (eq. any configured Vault Search, or retrieval of indirectly referenced objects).", Hidden = true, ShowWhen = ".parent { ._children{.key == 'ConfigurationMode' && .value == 'Advanced'} }")]
		public int SearchTimeout { get; set; } = 60;

		/// <summary>
		/// Gets or sets a value indicating whether the rule is business critical
		/// </summary>
		[DataMember(Order = 10100, Name = "BusinessCritical")]
		[JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
		public virtual bool BusinessCritical { get; set; }


		/// <summary>
		/// Returns true only when the object type matches and the template reference property holds
		/// a value; null objects, other types and an unconfigured reference property give false.
		/// </summary>
		public bool ObjectMatches(ObjVerEx obj)
		{
			{
				if (obj == null)
				{
					Log.Verbose("Unable to determine if object matches rule because it is null."); 
					
					return false;
				}


				bool hasOriginalTemplateReferenceProperty;

				// If ObjType is null, ObjType?.ID is null and the comparison is false, so every
				// object is treated as a non-matching type; for example, obj.Type 0 against a null
				// rule type goes to the else branch.
				if(obj.Type == ObjType?.ID)
				{
					// Without a resolvable property ID the reference cannot be looked up, so the
					// rule rejects the object.
					if (OriginalTemplatePropertyDef?.IsIDAvailable != true)
					{
						Log.Verbose("Original object template reference property is not configured for rule {Rule}.", Name);
						return false;
					}

					var refProperty = obj.Properties?.SearchForPropertyEx(OriginalTemplatePropertyDef.ID, true);
					// A missing property, a null typed value, or an empty, NULL or uninitialized
					// value all count as no template reference.
					if (refProperty?.Value == null || refProperty.Value.IsEmpty() || refProperty.Value.IsNULL() || refProperty.Value.IsUninitialized())
						hasOriginalTemplateReferenceProperty = false;
					else
						hasOriginalTemplateReferenceProperty = true;
				}
				else
				{
					Log.Verbose("Object {Obj} matches rule type: {ObjMatchesRuleType}.", obj.TryGetObjIDString(), false);
					return false;
				}


					Log.Verbose("Object {Obj} has reference to original template: {ObjHasTemplateRef}.", obj.TryGetObjIDString(), hasOriginalTemplateReferenceProperty);
				return hasOriginalTemplateReferenceProperty;
			}
		}
    }
}
