/*
 * Describes a configurable name/value parameter whose text is produced per M-Files object.
 * ToKeyValuePair always expands Name as placeholder text against the object. The value is chosen
 * by Type: Expression expands DynamicExpression, honouring HideMissingValues, while Property reads
 * DynamicProperty from the object and converts the result to a string. The editor attributes show
 * only the value field that matches the chosen Type, using ShowWhen tests on the stored type name.
 * The other field is kept but ignored at run time. An unset Type makes value resolution throw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFiles.VAF.Common;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Integrations;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class KeyValuePair
    {
        /// <summary>
        /// The ShowWhen expressions compare against the texts 'Expression' and 'Property', so
        /// renaming a member would hide its value field in the editor.
        /// </summary>
        public enum DynamicParameterType
        {
            Expression = 0,
            Property = 1,
        }

        private string _name;
        /// <summary>
        /// Specify name of parameter.
        /// </summary>
        [DataMember(Order = 1, Name = "Name")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// This is nullable so that a configuration saved without a choice can be detected.
        /// GetDynamicValue throws in that case instead of assuming a default.
        /// </summary>
        private DynamicParameterType? _parameterType;
        /// <summary>
        /// Specify DynamicParameterType to use: Expression or Property.
        /// </summary>
        [DataMember(Order = 2, Name = "DynamicParameterType")]
        [JsonConfEditor(Label = "Value type", IsRequired = true, HelpText = "Controls how value is specified. Use of Expression Value type to specify either static values, or dynamic property expressions. Use Property Value type to specify either name or ID of lookup based property value. This Value type is mostly used for specifying value list item IDs, because there is no such expression yet in M-Files.")]
        public DynamicParameterType? Type
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        private DynamicProperty _dynamicProperty;

        /// <summary>
        /// Specify DynamicProperty if Type is Property.
        /// </summary>
        [DataMember(Order = 3, Name = "DynamicProperty")]
        [JsonConfEditor(Label = "Value", HelpText = "Parameter property value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Property' } }")]
        public DynamicProperty DynamicProperty
        {
            get { return _dynamicProperty; }
            set { _dynamicProperty = value; }
        }

        /// <summary>
        /// This is serialized under the key DynamicValue, not DynamicExpression. It shares Order 3
        /// with DynamicProperty because only one of the two is shown at a time.
        /// </summary>
        private string _dynamicExpression;
        /// <summary>
        /// Specify DynamicExpression if Type is Expression.
        /// </summary>
        [DataMember(Order = 3, Name = "DynamicValue")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Value", HelpText = "Parameter value expression.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }")]
        public string DynamicExpression
        {
            get { return _dynamicExpression; }
            set { _dynamicExpression = value; }
        }

        /// <summary>
        /// This is read only on the Expression path. On the Property path it has no effect.
        /// </summary>
        [DataMember(Order = 4, Name = "HideMissingValues")]
        [JsonConfEditor(DefaultValue = false, Label = "Hide missing values", HelpText = "Hide missing values in dynamic property value expansion.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }")]
        public bool HideMissingValues { get; set; } = false;

        /// <summary>
        /// The key is expanded without HideMissingValues, using the default overload, while the
        /// value may hide missing placeholders. The value is resolved after the key, so an invalid
        /// Type throws only after the name has been expanded.
        /// </summary>
        public System.Collections.Generic.KeyValuePair<string, string> ToKeyValuePair(ObjVerEx obj)
        {
            return new System.Collections.Generic.KeyValuePair<string, string>(
                obj.ExpandPlaceholderText(Name),
                GetDynamicValue(obj)
                );
        }

        private string GetDynamicValue(ObjVerEx obj)
        {
            if (Type == null)
            {
                throw new Exception($"Dynamic parameter type is not set in configuration!");
            }
            else if (Type == DynamicParameterType.Expression)
            {
                return obj.ExpandPlaceholderText(DynamicExpression, HideMissingValues);
            }
            else if (Type == DynamicParameterType.Property)
            {
                // If no DynamicProperty is configured, or it yields null for this object, the
                // value is null rather than an exception.
                return DynamicProperty?.GetValue(obj)?.ToString();
            }
            else
            {
                // This is reached only when Type holds a number outside the enum, for example 2
                // cast to DynamicParameterType.
                throw new Exception($"Unrecognized dynamic parameter type is set in configuration!");
            }
        }
    }
}
