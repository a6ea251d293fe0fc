/*
 * Describes one property check for validation: which property condition must hold, where the value
 * comes from, and an optional error text. FetchObjectToValidatePropertyOn resolves the object that
 * carries the property, either the source itself or an object reached through the Object
 * expression.
 */
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common.Search;
using MFiles.VAF.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Validation
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class PropertyValidationRule : Rule
    {
        [DataMember(Order = 0, Name = nameof(Name))]
        [TextEditor(IsRequired = true, HelpText = "Unique rule name.")]
        public override string Name { get; set; }

        /// <summary>
        /// Picks the trigger source or a vault search as the start object; the editor default is
        /// Source.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(Common.ValueFrom))]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFrom.Source, HelpText = "Whether to get property to validate from trigger source or from vault search.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ValueFrom ValueFrom { get; set; }

        /// <summary>
        /// A property expression followed from the start object; when it is blank, the property is
        /// read on the start object itself.
        /// </summary>
        [DataMember(Order = 11)]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Label = "Referenced object", HelpText = "Use when property to validate is not located directly on selected source, but on some referenced object. Enter property expression pointing from trigger source/vault search to some other object that has property to validate.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public string Object { get; set; }

        [DataMember(Order = 12, Name = nameof(PropertyCondition))]
        [JsonConfEditor(IsRequired = true, Label = "Property condition", HelpText = "Property and the condition it must satisfy.")]
        public PropertyConditionExt PropertyCondition { get; set; }

        [DataMember(Order = 13, Name = nameof(CustomErrorMessage))]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false, Label = "Custom error message", HelpText = "Optional custom error message.",  Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public string CustomErrorMessage { get; set; }

        [DataMember(Order = 10000, Name = nameof(BusinessCritical))]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical { get; set; }

        /// <summary>
        /// Returns the start object when Object is blank. Otherwise it returns the first object
        /// reached by expanding the Object expression from the start object, or null when the
        /// expansion yields nothing.
        /// </summary>
        public MFiles.VAF.Common.ObjVerEx FetchObjectToValidatePropertyOn(MFiles.VAF.Common.ObjVerEx source)
        {
            // A null source is an error rather than a null result, unlike an empty expansion
            // below.
            if (source == null)
            {
                throw new Exception("Unable to fetch object for validation.");
            }

            if (string.IsNullOrWhiteSpace(Object))
            {
                return source;
            }

            // The expression can reach several objects, but only the first is validated.
            var objVers = source.ExpandReferenceTree(Object, true);
            if (objVers is null) { return null; }

            // An empty sequence gives null, so callers must handle both null cases.
            return objVers.FirstOrDefault();
        }
    }
}
