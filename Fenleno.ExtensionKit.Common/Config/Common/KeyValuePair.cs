/*
 * Configuration entry that becomes a name/value string pair for a given object. The name is always
 * expanded as placeholder text against that object, while the value comes either from a
 * placeholder expression or from a DynamicProperty, chosen by Type. The editor attributes show
 * only the value field that matches the chosen type, so both fields may hold data but only one is
 * read. Each setter stores the new value only when it differs from the current one.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class KeyValuePair
    {
        /// <summary>
        /// The ShowWhen rules below compare against the member names 'Expression' and 'Property',
        /// so renaming a member breaks which value field the editor shows.
        /// </summary>
        public enum DynamicParameterType
        {
            Expression = 0,

            Property = 1
        }

        /// <summary>
        /// Backing fields for the properties below, which guard each assignment with an equality
        /// check.
        /// </summary>
        string _name = default;
        DynamicParameterType? _type = default;
        DynamicProperty _dynamicProperty = default;
        string _dynamicValue = default;
        bool _hideMissingValues;

        [DataMember(Order = 1, Name = "Name")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Name")]
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value))
                {
                    return;
                }

                _name = value;
            }
        }

        [DataMember(Order = 2, Name = "DynamicParameterType")]
        [JsonConfEditor(Label = "Value type", IsRequired = true, HelpText = valueTypeHelpText)]
        public DynamicParameterType? Type
        {
            get => _type;
            set
            {
                if (object.ReferenceEquals(_type, value))
                {
                    return;
                }

                _type = value;
            }
        }

        [DataMember(Order = 3, Name = "DynamicProperty")]
        [JsonConfEditor(Label = "Value", HelpText = _valueHelpText, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Property' } }")]
        public DynamicProperty DynamicProperty
        {
            get => _dynamicProperty;
            set
            {
                if (object.ReferenceEquals(_dynamicProperty, value))
                {
                    return;
                }

                _dynamicProperty = value;
            }
        }

        [DataMember(Order = 3, Name = "DynamicValue")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Value", HelpText = "Parameter value expression.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }")]
        public string DynamicExpression
        {
            get => _dynamicValue;
            set
            {
                if (string.Equals(_dynamicValue, value))
                {
                    return;
                }

                _dynamicValue = value;
            }
        }

        /// <summary>
        /// Used only on the Expression path, where it is passed as the second argument of
        /// ExpandPlaceholderText; the editor shows it only when the type is Expression.
        /// </summary>
        [DataMember(Order = 4, Name = "HideMissingValues")]
        [JsonConfEditor(DefaultValue = false, Label = "Hide missing values", HelpText = "Hide missing values in dynamic property value expansion.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }")]
        public bool HideMissingValues
        {
            get => _hideMissingValues;
            set
            {
                if (bool.Equals(_hideMissingValues, value))
                {
                    return;
                }

                _hideMissingValues = value;
            }
        }

        /// <summary>
        /// The key is expanded with the second flag fixed to false, so HideMissingValues affects
        /// only the value; an unset or unknown Type makes this method throw through
        /// GetDynamicValue.
        /// </summary>
        public KeyValuePair<string, string> ToKeyValuePair(ObjVerEx obj)
        {
            return new KeyValuePair<string, string>(obj.ExpandPlaceholderText(Name, false, false), GetDynamicValue(obj));
        }

        private string GetDynamicValue(ObjVerEx obj)
        {
            switch (Type)
            {
                // A missing type is a configuration error, and any number outside the two enum
                // members reaches the default branch and throws as well.
                case null:
                    {
                        throw new Exception("Dynamic parameter type is not set in configuration!");
                    }
                default:
                    {
                        throw new Exception("Unrecognized dynamic parameter type is set in configuration!");
                    }
                case DynamicParameterType.Expression:
                    {
                        return obj.ExpandPlaceholderText(DynamicExpression, HideMissingValues, false);
                    }
                case DynamicParameterType.Property:
                    {
                        // Yields null when no DynamicProperty is configured or its value is null;
                        // otherwise the ToString text of whatever GetValue returns, such as a
                        // value list item ID.
                        return DynamicProperty?.GetValue(obj)?.ToString();
                    }
            }
        }

        /// <summary>
        /// Kept as constants because attribute arguments must be compile-time constants.
        /// </summary>
        private const string _valueHelpText = "Parameter property value.";
        private const string valueTypeHelpText = "Controls how value is specified. Use of Expression Value type to specify either static values, or dynamic property expressions. Use Property Value type to specify either name or ID of lookup based property value. This Value type is mostly used for specifying value list item IDs, because there is no such expression yet in M-Files.";
    }
}
